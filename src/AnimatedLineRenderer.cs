using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Flip-book animation on a line renderer: its material's texture is a grid of Tiles.x by
	/// Tiles.y frames, read row after row from the top left, and one is shown at a time,
	/// FramesPerSecond frames a second. It loops, or with DisableAtEnd it deactivates after the
	/// last frame.
	/// </summary>
	public class AnimatedLineRenderer : GameElement
	{
		public LineRenderer Renderer;
		public Vector2 Tiles = Vector2.one;
		public float FramesPerSecond = 24f;
		public bool DisableAtEnd = false;

		private float m_frameTimer;

		public int CurrentFrame { get; set; }

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Renderer = null;
		}

		public override void Run()
		{
			base.Run();

			int columns = Mathf.Max(1, Mathf.RoundToInt(Tiles.x));
			int rows = Mathf.Max(1, Mathf.RoundToInt(Tiles.y));
			int tiles = columns * rows;
			m_frameTimer += Time.deltaTime;
			float frameDuration = FramesPerSecond > 0f ? 1f / FramesPerSecond : float.MaxValue;
			while (m_frameTimer >= frameDuration)
			{
				m_frameTimer -= frameDuration;
				if (CurrentFrame + 1 >= tiles && DisableAtEnd)
				{
					gameObject.SetActive(false);
					return;
				}
				CurrentFrame = (CurrentFrame + 1) % tiles;
			}

			Material material = Renderer.material;
			int column = CurrentFrame % columns;
			int row = CurrentFrame / columns;
			material.SetTextureScale("_MainTex", new Vector2(1f / columns, 1f / rows));
			material.mainTextureOffset = new Vector2((float)column / columns, 1f - (float)(row + 1) / rows);
		}
	}
}
