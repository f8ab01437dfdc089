/*
 * Asset holding a dialog speaker's sprite, color and translation key.
 */
using UnityEngine;

namespace Pankapu
{
    public class DialogCharacterData : ScriptableObject
    {
        public Sprite Sprite = null;
        public Color Color;
        public string TranslationKey;
    }
}
