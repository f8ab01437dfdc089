namespace Pankapu
{
	/// <summary>
	/// Languages of the game, named by their code.
	/// </summary>
	public enum ELanguage
	{
		en,
		fr,
		de,
		es,
		ru,
		cn,
		jp,
	}
}
