using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Pool of copies of a prefab component.
	/// </summary>
	public class MonoBehaviourPool<T> : PrefabPool<T> where T : MonoBehaviour
	{
		public MonoBehaviourPool(T prefab, int count = 1, bool growable = true, Transform parent = null)
			: base(prefab, count, growable, parent)
		{
		}

		protected override GameObject GetGameObject(T item)
		{
			return item.gameObject;
		}
	}
}
