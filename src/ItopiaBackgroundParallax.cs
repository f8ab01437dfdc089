/*
 * Scatter tool, also usable in the editor. Generate destroys every child of Container, then fills
 * Zone with a grid of random prefab copies, one per MaxDistance cell, each jittered inside its
 * cell. Each copy takes Container's layer.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class ItopiaBackgroundParallax : MonoBehaviour
	{
		public Transform Container;

		public GameObject[] Prefabs;

		public Rect Zone = new Rect(0, 0, 1000, 500);

		public Vector2 MinDistance = new Vector2(20, 20);

		public Vector2 MaxDistance = new Vector2(30, 30);

	    void OnDestroy()
	    {
	        Container = null;
	        Prefabs = null;
	    }

	    public void Generate()
	    {
	        // On retire les anciens
	        for(int i = Container.childCount - 1; i>=0; i--)
	        {
	            Transform child = Container.GetChild(i);
	            DestroyImmediate(child.gameObject);
	        }

	        // Combien de spawn par largeur et hauteur
	        int spawnX = Mathf.RoundToInt(Zone.width / MaxDistance.x);
	        // Cell counts are rounded: a 1000 by 500 zone with MaxDistance 30 gives 33 by 17
	        // cells.
	        int spawnY = Mathf.RoundToInt(Zone.height / MaxDistance.y);

	        // On boucle
			for (int x = 0; x < spawnX; x++)
	        {
				for (int y = 0; y < spawnY; y++)
	            {
	                // Each copy sits MinDistance to MaxDistance into its cell. With 20 and 30,
	                // neighbours end up 20 to 40 units apart on each axis.
	                Vector2 randomPosition = new Vector2(x * MaxDistance.x + Random.Range(MinDistance.x, MaxDistance.x), y * MaxDistance.y + Random.Range(MinDistance.y, MaxDistance.y));

	                // On prend un objet au pif
	                GameObject prefab = Prefabs[UnityEngine.Random.Range(0, Prefabs.Length)];
	                prefab = GameObject.Instantiate(prefab) as GameObject;
	                // The position is set before SetParent, which keeps the world position, so
	                // Zone is effectively in world space.
	                prefab.transform.localPosition = new Vector3(Zone.x + randomPosition.x, Zone.y + randomPosition.y);
	                prefab.transform.SetParent(Container);
	                prefab.layer = Container.gameObject.layer;
	            }
	        }
	    }
	}
}
