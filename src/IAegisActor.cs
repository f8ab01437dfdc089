namespace Pankapu
{
	/// <summary>
	/// An actor that wields aegises and can switch between them.
	/// </summary>
	public interface IAegisActor
	{
		EAegisType CurrentAegisType { get; }

		/// <summary>Returns false when the aegis could not be selected.</summary>
		bool SelectAegis(EAegisType aegisType, bool forced = false);
		void SelectNextAegis(bool forced = false);
	}
}
