/*
 * Each frame, including in edit mode, copies SortingOrder rounded down into the renderer's integer
 * sorting order: 2.7 gives 2 and −0.5 gives −1.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class WormSand : GameElement 
	{
		public SpriteRenderer Renderer;
		public float SortingOrder;
		public Sprite[] Sprites;
		
		
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			Renderer = null;
			Sprites = null;
		}

		private void Update()
		{
			Renderer.sortingOrder = Mathf.FloorToInt(SortingOrder);
		}
	}
}
