using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Spawns copies of one actor from a pool, for the weapons that invoke actors.
	/// </summary>
	public interface IActorManager
	{
		Actor Spawn(Vector3 position, bool LookingToTheRight, bool instantSpawn, string spawnID, bool warpToGround = true, bool autoActivation = true);
	}
}
