/*
 * Keeps a table of typed game variables in one asset loaded from Resources, keyed by name. Each
 * variable is an int or a bool, with default values and flags. Unity cannot serialize the
 * dictionary, so OnBeforeSerialize copies it into two parallel lists and OnAfterDeserialize
 * rebuilds it from them. GetIntDefaultValue and GetBoolDefaultValue read defaults through
 * getVariable, which checks that the name exists and has the requested type. GameDataVarAttribute
 * carries a variable type for use on fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class GameDataVarList : ScriptableObject, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Serializable entry; Type decides which of the two default fields the typed getters read.
        /// </summary>
        [Serializable]
        public class Var
        {
            public enum EType
            {
                Int,
                Bool
            }
            public EType Type;

            public bool BoolDefaultValue;
            public int IntDefaultValue;

            public bool IsStat;
            public bool Tmp;
        }

        private static GameDataVarList s_singleton = null;

        private Dictionary<string, Var> m_items = new Dictionary<string, Var>();

        /// <summary>
        /// Parallel to m_values: index i of each list forms one entry. Both lists are filled only
        /// by OnBeforeSerialize.
        /// </summary>
        [SerializeField]
        private List<string> m_keys = new List<string>();

        [SerializeField]
        private List<Var> m_values = new List<Var>();

        public Dictionary<string, Var> Items
        {
            get { return m_items; }
        }

        #region Singleton
        public static GameDataVarList Singleton
        {
            get
            {
                // Loaded on first access from the Resources asset named GameDataVarsList. If that
                // asset is missing or has another type, the cast gives null and the next access
                // tries again.
                if (s_singleton == null)
                    s_singleton = Resources.Load("GameDataVarsList", typeof(GameDataVarList)) as GameDataVarList;

                return s_singleton;
            }
        }
        #endregion

        #region Methods
        public void AddItem(string name)
        {
            // Dictionary.Add throws if the name already exists. The new entry starts as an Int
            // variable with defaults 0 and false.
            m_items.Add(name, new Var());
        }

        public int GetIntDefaultValue(string name)
        {
            Var var = getVariable(name, Var.EType.Int);
            return var.IntDefaultValue;
        }

        public bool GetBoolDefaultValue(string name)
        {
            Var var = getVariable(name, Var.EType.Bool);
            return var.BoolDefaultValue;
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Throws for an unknown name and for a type mismatch, for example GetIntDefaultValue
        /// called on a variable stored as Bool.
        /// </summary>
        private Var getVariable(string name, Var.EType type)
        {
            Var variable;
            if (m_items.TryGetValue(name, out variable))
            {
                if (variable.Type != type)
                    throw new System.Exception("Incorrect variable type");

            }
            else
                throw new System.Exception("Unable to find variable with name \"" + name + "\"");

            return variable;
        }

        #endregion

        #region ISerializationCallbackReceiver methods
        // save the dictionary to lists
        public void OnBeforeSerialize()
        {
            m_keys.Clear();
            m_values.Clear();

            foreach (KeyValuePair<string, Var> kvp in m_items)
            {
                m_keys.Add(kvp.Key);
                m_values.Add(kvp.Value);
            }
        }

        // load dictionary from lists
        public void OnAfterDeserialize()
        {
            m_items = new Dictionary<string, Var>();

            // Pairs stop at the shorter list, so an unmatched key or value is dropped. A duplicate
            // key makes Add throw.
            for (int i = 0; i != Math.Min(m_keys.Count, m_values.Count); i++)
            {
                m_items.Add(m_keys[i], m_values[i]);
            }
        }
        #endregion
    }

    /// <summary>
    /// Attribute that records which variable type a field expects, readable through Type.
    /// </summary>
    public class GameDataVarAttribute : PropertyAttribute
    {
        #region Constructor
        public GameDataVarAttribute(GameDataVarList.Var.EType type)
        {
            Type = type;
        }
        #endregion

        #region Accessor
        public GameDataVarList.Var.EType Type { get; set; }
        #endregion
    }
}
