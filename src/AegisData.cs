/*
 * Tuning asset for one aegis type: resistance, damage, combo and air-jump limits, a platform-break
 * flag, plus linked animyth and per-level data. Both of its serialization callbacks are empty.
 */
using UnityEngine;

namespace Pankapu
{
    public class AegisData : ScriptableObject, ISerializationCallbackReceiver
    {
        public EAegisType AegisType;
        public int Resistance;
        public int Damages;
        public int MaxCombo;
        public int MaxAirCombo;
        public bool InstantBreakPlatform;
        public int MaxAirJump;

        public AnimythData[] Animyths;
        public AegisLevelData[] Levels;

        #region ISerializationCallbackReceiver implementation
        public void OnBeforeSerialize() { }

        public void OnAfterDeserialize() { }
        #endregion
    }
}
