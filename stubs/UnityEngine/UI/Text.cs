// Stand-in for the engine's UI (UnityEngine.UI): text labels and a text measurer that estimates sizes from the characters and font size (no glyphs are laid out).
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public sealed class Font : Object
	{
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize;
		public int resizeTextMaxSize;
		public bool updateBounds;
		public VerticalWrapMode verticalOverflow;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
		public bool generateOutOfBounds;
	}

	// Sizes are estimated: each character is half the font size wide, each line the font size times the spacing tall.
	public sealed class TextGenerator
	{
		private const float CharacterWidth = 0.5f;

		/// <summary>
		/// With rich text on, every angle-bracketed run is removed, while Unity strips only the
		/// tags it recognises and shows any others as text.
		/// </summary>
		private static string Plain(string str, bool richText) { return richText ? Regex.Replace(str ?? "", "<[^>]*>", "") : (str ?? ""); }

		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			int longest = 0;
			foreach (string line in Plain(str, settings.richText).Split('\n')) longest = Mathf.Max(longest, line.Length);
			return longest * settings.fontSize * CharacterWidth * Scale(settings);
		}

		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			int lines = 0;
			float charWidth = settings.fontSize * CharacterWidth * Scale(settings);
			bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f && charWidth > 0f;
			// Lines are split by character count, not at word boundaries as in Unity. With extents
			// 70 and fontSize 14, a character is 7 wide, so perLine is 10 and a 25-character line
			// counts as 3 lines.
			int perLine = wrap ? Mathf.Max(1, Mathf.FloorToInt(settings.generationExtents.x / charWidth)) : int.MaxValue;
			foreach (string line in Plain(str, settings.richText).Split('\n')) lines += Mathf.Max(1, (line.Length + perLine - 1) / perLine);
			float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
			return lines * settings.fontSize * spacing * Scale(settings);
		}

		private static float Scale(TextGenerationSettings settings) { return settings.scaleFactor > 0f ? settings.scaleFactor : 1f; }
	}
}

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		private string m_text = "";
		public string text { get { return m_text; } set { m_text = value ?? ""; SetVerticesDirty(); } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public float lineSpacing { get; set; } = 1f;
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }

		private TextGenerationSettings Settings(Vector2 extents)
		{
			return new TextGenerationSettings
			{
				font = font, color = color, fontSize = fontSize, fontStyle = fontStyle, lineSpacing = lineSpacing, richText = supportRichText,
				scaleFactor = 1f, textAnchor = alignment, horizontalOverflow = horizontalOverflow, verticalOverflow = verticalOverflow, generationExtents = extents
			};
		}

		public float preferredWidth { get { return new TextGenerator().GetPreferredWidth(m_text, Settings(Vector2.zero)); } }

		public float preferredHeight
		{
			get
			{
				RectTransform rt = rectTransform;
				return new TextGenerator().GetPreferredHeight(m_text, Settings(new Vector2(rt != null ? rt.rect.width : 0f, 0f)));
			}
		}
	}
}
