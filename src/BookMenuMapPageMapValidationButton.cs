/*
 * Colours the button text by whether this component is enabled, refreshing it in OnEnable and
 * OnDisable so that toggling enabled updates the colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuMapPageMapValidationButton : MenuElement
    {
        public Color EnabledColor;
        public Color DisabledColor;

        public Text Text;

        void OnEnable()
        {
            this.updateDisplay();
        }
        void OnDisable()
        {
            this.updateDisplay();
        }

        private void updateDisplay()
        {
            this.Text.color = this.enabled ? this.EnabledColor : DisabledColor;
        }
    }

}
