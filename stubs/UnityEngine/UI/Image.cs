// Stand-in for the engine's UI (UnityEngine.UI): images holding their sprite or texture (nothing is drawn).
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		private Sprite m_sprite;
		public Sprite sprite { get { return m_sprite; } set { m_sprite = value; SetVerticesDirty(); } }
		public override Texture mainTexture { get { return m_sprite != null ? m_sprite.texture : base.mainTexture; } }
	}

	public class RawImage : MaskableGraphic
	{
		private Texture m_texture;
		public Texture texture { get { return m_texture; } set { m_texture = value; SetVerticesDirty(); } }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public override Texture mainTexture { get { return m_texture != null ? m_texture : base.mainTexture; } }
	}
}
