/*
 * Serializable radio option holding a value, a plain label, a Localized flag and a localization
 * entry, plus SimpleRadioMenuButton subclasses for int and ELanguage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    [Serializable]
    public class SimpleRadioButtonOption
    {
        public string Value;
        public string Label;
        public bool Localized;
        public LocalizationInfo Localization;
    }

    public class SimpleRadioIntMenuButton : SimpleRadioMenuButton<int> { }

    public class SimpleRadioLanguageMenuButton : SimpleRadioMenuButton<ELanguage> { }
}
