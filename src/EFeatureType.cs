namespace Pankapu
{
	/// <summary>
	/// A feature of a game element.
	/// </summary>
	public enum EFeatureType
	{
		LifePoints,
		ActionPoints,
		DamagePoints,
		ResistancePoints,
	}
}
