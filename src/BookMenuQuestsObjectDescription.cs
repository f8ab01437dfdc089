/*
 * The write-only Data property fills the panel from a key object: the title through its
 * localization key plus UpdateText, and the description from already-localized text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu {
    public class BookMenuQuestsObjectDescription : MonoBehaviour
    {
        public LocalizedUIText Title;
        public Text Description;

        public KeyObjectData Data
        {
            set
            {
                Title.Localization.Key = value.LocalizationNameKey;
                Title.UpdateText(false);
                Description.text = value.LocalizedDescription;
            }
        }
    }
}
