namespace Pankapu
{
	/// <summary>
	/// Aegis (weapon set) of an actor. Undefined means none was given, None means the actor has none; Bravery is 1, the time trial's start aegis.
	/// </summary>
	public enum EAegisType
	{
		Undefined = -1,
		None = 0,
		Bravery = 1,
		Ardour = 2,
		Faith = 3,
	}
}
