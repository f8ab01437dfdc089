/*
 * Holds inspector settings for decorating a Ferr2D path terrain with background and foreground
 * sprites and drops. The class itself does nothing beyond clearing these references when it is
 * destroyed.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class StarsSeaFerr : MonoBehaviour
	{
		public Renderer FerrRenderer;
		public Ferr2DT_PathTerrain FerrPath;
		public bool AutoGeneration = true;
		public int RandomSeed;
		[Header("Background")]
		public Transform BackgroundContainer;
		public Sprite[] BackgroundSprites;
		public float MaxAngle = 10f;
		public float BackgroundMaxOffset = .4f;
		public float BackgroundMinOffset = .3f;
		public float BackgroundSpriteDistance = 8f;
		[Header("Foreground")]
		[SortingLayer]
		public int ForegroundSortingLayer;
		public int ForegroundSortingOrder;
		public Transform ForegroundContainer;
		public Sprite[] ForegroundSprites;
		public GameObject[] ForegroundDrops;
		public float ForegroundDropOffset;
		public float ForegroundDropRate = .1f;
		public float ForegroundMaxOffset = .1f;
		public float ForegroundMinOffset = -.1f;
		public float ForegroundSpriteDistance = 8f;

		private void OnDestroy()
		{
			FerrRenderer = null;
			FerrPath = null;
			BackgroundContainer = null;
			BackgroundSprites = null;
			ForegroundContainer = null;
			ForegroundSprites = null;
			ForegroundDrops = null;
		}
	}
}
