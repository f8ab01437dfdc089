// Stand-in for the engine (UnityEngine.Events): the namespace two game files import; nothing of it is called.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
