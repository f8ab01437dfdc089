namespace Pankapu
{
	/// <summary>
	/// Kind of a condition.
	/// </summary>
	public enum EConditionType
	{
		FeatureChanged,
		IsAttacking,
		IsPreparingAttack,
		Loot,
	}
}
