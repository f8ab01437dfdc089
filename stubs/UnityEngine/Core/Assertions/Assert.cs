// Stand-in for the engine (UnityEngine.Assertions): the namespace some game files import; none of them asserts.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
