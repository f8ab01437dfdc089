/*
 * Draws a line on each side of a localized title, measured from the text's own x position, and
 * resizes the lines so they fill the border width around the text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuColoredBorderTitle : LocalizedUIText
    {
        public RectTransform BorderTransform;
        public Image LeftLine;
        public Image RightLine;
        public float LineOffset = 10;
        public float BorderOffset = 52;

        /// <summary>
        /// Example: text at x 20 with width 100 and LineOffset 10 puts the left line at -10+20-50 =
        /// -40 and the right one at 80; the widths follow the same formula as BookMenuBaseHeader.
        /// </summary>
        public override bool UpdateText(bool forced = false)
        {
            if (!base.UpdateText(forced))
            {
                return false;
            }

            LeftLine.rectTransform.anchoredPosition = new Vector2(
                                    -LineOffset + Text.rectTransform.anchoredPosition.x - Text.preferredWidth / 2,
                                    LeftLine.rectTransform.anchoredPosition.y);
            LeftLine.rectTransform.sizeDelta = new Vector2(
                                    -LineOffset + (BorderTransform.rect.width - BorderOffset - Text.preferredWidth) / 2,
                                    LeftLine.rectTransform.sizeDelta.y);

            RightLine.rectTransform.anchoredPosition = new Vector2(
                                    LineOffset+ Text.rectTransform.anchoredPosition.x + Text.preferredWidth / 2,
                                    RightLine.rectTransform.anchoredPosition.y);
            RightLine.rectTransform.sizeDelta = new Vector2(
                                    -LineOffset + (BorderTransform.rect.width - BorderOffset - Text.preferredWidth) / 2,
                                    LeftLine.rectTransform.sizeDelta.y);

            return true;
        }
    }
}
