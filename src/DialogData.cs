/*
 * Dialog content model: a DialogDataList asset maps dialog IDs to DialogData, each an ordered
 * array of DialogStepData. Setters on the list and the dialog stamp each step with its owner's ID
 * and its array position, which DialogTranslationKey combines into a localization key. The list
 * keeps a SortedDictionary at runtime and mirrors it into parallel key and value lists through
 * Unity's serialization callbacks, restamping the IDs after loading.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
    [Serializable]
    public class DialogStepData
    {
        /// <summary>
        /// These are properties, which Unity does not serialize, so after a load they are restored
        /// by DialogData.DialogID, set from DialogDataList.OnAfterDeserialize.
        /// </summary>
        public string DialogID { get; set; }
        public int Index { get; set; }

        public DialogCharacterData LeftCharacter = null;
        public DialogCharacterData RightCharacter = null;

        public bool LeftCharacterIsSpeaking = false;

        // Music Behaviour
        public string Event = string.Empty;
        public List<ParamRef> MusicParameters = new List<ParamRef>();

        public static string GenerateTranslationKey(string dialogID, int index)
        {
            // The index is zero-padded to three digits: ("intro", 5) gives
            // "DIALOG_intro_STEP_005", and an index of 1234 keeps all four digits.
            return "DIALOG_" + dialogID + "_STEP_" + index.ToString("000");
        }

        public string DialogTranslationKey
        {
            get
            {
                return GenerateTranslationKey(DialogID, Index);
            }
        }
    }

    [Serializable]
    public class DialogData
    {
        public string DialogID
        {
            // Stamps every step with the new ID and its current array position, keeping
            // translation keys consistent after a rename or a load.
            set
            {
                m_dialogId = value;
                for (int i = 0; i < Data.Length; ++i)
                {
                    Data[i].DialogID = value;
                    Data[i].Index = i;
                }
            }

            get
            {
                return m_dialogId;
            }
        }

        public DialogStepData[] Data = new DialogStepData[0];
        private string m_dialogId;

        public DialogStepData this[int i]
        {
            set
            {
                // The step is stamped with this dialog's ID and slot i before it is stored, so
                // assigning a step moves its translation key as well.
                value.DialogID = this.DialogID;
                value.Index = i;
                Data[i] = value;
            }

            get
            {
                return Data[i];
            }
        }

        public int Length
        {
            get
            {
                return Data.Length;
            }
        }

        /// <summary>
        /// Out-of-range indexes are ignored. Later steps shift left through the indexer so each is
        /// re-indexed. Removing 0 from [A,B,C] leaves [B,C] with indexes 0 and 1.
        /// </summary>
        public void Remove(int index)
        {
            if (index >= 0 && index < Data.Length)
            {
                for (int i = index; i < Data.Length - 1; ++i)
                {
                    this[i] = this[i+1];
                }
                Array.Resize(ref Data, Data.Length - 1);
            }
        }

        /// <summary>
        /// An index of -1 appends. Otherwise steps from the end down to index shift up one and are
        /// re-indexed before the new step fills index. Inserting at 0 into [A,B] gives [new,A,B]
        /// with indexes 0, 1, 2.
        /// </summary>
        public DialogStepData CreateNew(int index = -1)
        {
            Array.Resize(ref Data, Data.Length + 1);

            if (index != -1)
            {
                for (int i = Data.Length - 1; i > index; --i)
                {
                    Data[i] = Data[i - 1];
                    Data[i].Index = i;
                }
            }

            int dataIndex = (index == -1) ? Data.Length - 1 : index;

            Data[dataIndex] = new DialogStepData();
            Data[dataIndex].DialogID = DialogID;
            Data[dataIndex].Index = dataIndex;

            return Data[dataIndex];
        }
    }

    [Serializable]
    public class DialogDataList : ScriptableObject, ISerializationCallbackReceiver
    {

        /// <summary>
        /// Parallel lists hold the dictionary in a form Unity can serialize; entry i of m_keys
        /// belongs to entry i of m_values.
        /// </summary>
        [UnityEngine.SerializeField]
        private List<string> m_keys = new List<string>();
        [UnityEngine.SerializeField]
        private List<DialogData> m_values = new List<DialogData>();

        /// <summary>
        /// Sorted by key, so Keys enumerates dialog IDs in order.
        /// </summary>
        private SortedDictionary<string, DialogData> Data = new SortedDictionary<string, DialogData>();

        public static string GenerateAssetPath(int chapter, int level)
        {
            // Chapter and level are zero-padded to two digits: (1, 2) gives
            // "Assets/Data/Dialog/C01_L02.asset".
            return "Assets/Data/Dialog/C" + chapter.ToString("00") + "_L" + level.ToString("00") + ".asset";
        }

        public void OnBeforeSerialize()
        {
            // Both lists are rebuilt from Data on every save, so they always mirror the dictionary
            // when written.
            m_keys.Clear();
            m_values.Clear();

            foreach (var pair in Data)
            {
                m_keys.Add(pair.Key);
                m_values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Data = new SortedDictionary<string, DialogData>();

            // Pairs entries only up to the shorter list; restamping each DialogID restores the
            // unserialized step IDs and indexes. Add throws on a duplicate key.
            for (int i = 0; i != Math.Min(m_keys.Count, m_values.Count); i++)
            {
                Data.Add(m_keys[i], m_values[i]);
                m_values[i].DialogID = m_keys[i];
            }
        }

        public SortedDictionary<string, DialogData>.KeyCollection Keys
        {
            get
            {
                return Data.Keys;
            }
        }

        public DialogData this[string dialogID]
        {
            set
            {
                // Restamps the dialog and its steps with the key it is stored under and replaces
                // any dialog already stored with that ID.
                value.DialogID = dialogID;
                Data[dialogID] = value;
                m_keys.Add(dialogID);
            }

            get
            {
                // Returns null for an unknown ID instead of throwing.
                DialogData dialogData = null;
                Data.TryGetValue(dialogID, out dialogData);
                return dialogData;
            }
        }

        public void Remove(string dialogID)
        {
            m_keys.Remove(dialogID);
            Data.Remove(dialogID);
        }

        // Careful! Rename doesn't clear the translation already created with DialogTranslationKey
        // eg, "previous" key will keep always existing (and taking memory)
        public void Rename(string dialogID, string newDialogID)
        {
            // Does nothing when the old ID is missing. Re-adding under the new ID restamps every
            // step, so their translation keys change, and an existing dialog with the new ID is
            // replaced.
            DialogData dialog = this[dialogID];

            if (dialog != null)
            {
                Remove(dialogID);
                this[newDialogID] = dialog;
            }
        }
    }

    [Serializable]
    public class DialogID
    {
        public string Value;
        public int Chapter = 1;
        public int Level = 1;
    }

}
