using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Shows the stars that turn over stunned actors. Spawn hangs a set of stars from the prefab
	/// pool on a target at an offset, its front part drawn on one sorting layer and order and its
	/// back part on another, and returns an id that Despawn takes to hand the set back. The sorting
	/// orders are applied; the layers are read as names and stay those of the prefab.
	/// </summary>
	public class ActorStunStarsManager : InSceneSingleton<ActorStunStarsManager>
	{
		public GameObject StarsPrefab;
		/// <summary>Renderer of the prefab drawn in front of the actor; the others go behind.</summary>
		public int FrontRendererIndex = 0;

		private GameObjectPool m_pool;
		private Dictionary<int, GameObject> m_spawned = new Dictionary<int, GameObject>();
		private int m_nextId;

		public override void AwakeImpl()
		{
			m_pool = new GameObjectPool(StarsPrefab, 1, true, transform);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (m_pool != null)
			{
				m_pool.Destroy();
				m_pool = null;
			}
			m_spawned.Clear();
		}

		public int Spawn(Transform target, Vector3 offset, string frontSortingLayer, int frontSortingOrder, string backSortingLayer, int backSortingOrder = 0, float scale = 1f)
		{
			GameObject stars = m_pool.GetObject();
			Transform starsTransform = stars.transform;
			starsTransform.SetParent(target, false);
			starsTransform.localPosition = offset;
			starsTransform.localScale = Vector3.one * scale;

			Renderer[] renderers = stars.GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < renderers.Length; i++)
			{
				bool front = i == FrontRendererIndex;
				renderers[i].sortingOrder = front ? frontSortingOrder : backSortingOrder;
			}

			stars.SetActive(true);
			int id = m_nextId++;
			m_spawned.Add(id, stars);
			return id;
		}

		/// <summary>Hands back the stars of this id; unknown ids are ignored.</summary>
		public void Despawn(int id)
		{
			GameObject stars;
			if (m_spawned.TryGetValue(id, out stars))
			{
				m_spawned.Remove(id);
				if (stars)
				{
					stars.transform.SetParent(transform, false);
					stars.SetActive(false);
				}
			}
		}
	}
}
