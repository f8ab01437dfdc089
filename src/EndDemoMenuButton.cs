/*
 * Menu element that colors its text with OverColor while selected and OutColor otherwise, updated
 * in the IsSelectedChanged hook.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class EndDemoMenuButton : MenuElement
    {
        public Text Text;
        public Color OverColor = Color.white;
        public Color OutColor = new Color(0f, 86f / 255f, 255f);

        protected override void IsSelectedChanged()
        {
            base.IsSelectedChanged();
            Text.color = IsSelected ? OverColor : OutColor;
        }
    }
}
