// Stand-in for the engine (UnityEngine.AI): a navigation agent holding its destination (no path finding).
namespace UnityEngine.AI
{
	public sealed class NavMeshAgent : Behaviour
	{
		public Vector3 destination { get; set; }
		public bool SetDestination(Vector3 target) { destination = target; return true; }
	}
}
