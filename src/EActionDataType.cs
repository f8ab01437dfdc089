namespace Pankapu
{
	/// <summary>
	/// Type tag of a serialized action data; it is written as an int, so values keep their order.
	/// </summary>
	public enum EActionDataType
	{
		BraveryCrystalDestructor,
		BurnInfoChange,
		BurnState,
		ComboMaxChange,
		FeatureChange,
		FeatureMaxValueChange,
		UnlockAegis,
		WeaponUnlock
	}
}
