using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Pool of copies of a prefab object.
	/// </summary>
	public class GameObjectPool : PrefabPool<GameObject>
	{
		public GameObjectPool(GameObject prefab, int count = 1, bool growable = true, Transform parent = null)
			: base(prefab, count, growable, parent)
		{
		}

		protected override GameObject GetGameObject(GameObject item)
		{
			return item;
		}
	}
}
