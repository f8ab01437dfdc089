/*
 * Small hint asset with an ID and a sprite. Its description comes from LocalizationManager under a
 * key built from the ID; for example, ID 12 gives HINT_MINI_012_DESCRIPTION.
 */
using UnityEngine;

namespace Pankapu
{
    public class HintMiniData : ScriptableObject
    {
        [ReadOnly]
        public int ID;
        public Sprite Visual;

        public string LocalizedDescription
        {
            get
            {
                string key = LocalizationKey + "_DESCRIPTION";
                return LocalizationManager.Singleton[key];
            }
        }

        public string LocalizationKey
        {
            get { return "HINT_MINI_" + ID.ToString("000"); }
        }
    }
}
