/*
 * Lays out a localized header with a line on each side of the centered text and a cursor to its
 * left, recomputed whenever the base text update reports success.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuBaseHeader : LocalizedUIText
    {
        public RectTransform HeaderTransform;
        public RectTransform CursorPosition;
        public Image LeftLine;
        public Image RightLine;
        public float CursorOffset = 10;
        public float LineOffset = 10;
        public float BorderOffset = 52;

        /// <summary>
        /// Returns false without touching the layout when the base update fails.
        /// </summary>
        public override bool UpdateText(bool forced = false)
        {
            if (!base.UpdateText(forced))
            {
                return false;
            }

            // Example: a header width of 400, BorderOffset 52, text width 100 and LineOffset 10
            // give each line a width of -10 + (400-52-100)/2 = 114, at x = -60 and 60; with
            // CursorOffset 10, the cursor sits at x = -60.
            LeftLine.rectTransform.anchoredPosition = new Vector2(
                                    - LineOffset - Text.preferredWidth / 2,
                                    LeftLine.rectTransform.anchoredPosition.y);
            LeftLine.rectTransform.sizeDelta = new Vector2(
                                    - LineOffset + (HeaderTransform.rect.width - BorderOffset - Text.preferredWidth) / 2,
                                    LeftLine.rectTransform.sizeDelta.y);

            RightLine.rectTransform.anchoredPosition = new Vector2(
                                    LineOffset + Text.preferredWidth / 2,
                                    RightLine.rectTransform.anchoredPosition.y);
            RightLine.rectTransform.sizeDelta = new Vector2(
                                    - LineOffset + (HeaderTransform.rect.width - BorderOffset - Text.preferredWidth) / 2,
                                    RightLine.rectTransform.sizeDelta.y);

            // Cursor
            CursorPosition.anchoredPosition = new Vector2(
                                    - CursorOffset - Text.preferredWidth / 2,
                                    CursorPosition.anchoredPosition.y);

            return true;
        }
    }
}
