using System;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// A quest: its objectives (each may point at a level to go to), whether they must be done in
	/// order, and the key objects and animyths given when it is completed. Texts come from the
	/// localization store.
	/// </summary>
	public class QuestData : ScriptableObject
	{
		#region Inner Types

		[Serializable]
		public class Objective
		{
			public bool LinkedToLevel;
			public int Chapter;
			public int Level;
			/// <summary>Given when the objective is completed.</summary>
			public KeyObjectData[] KeyObjectReward = new KeyObjectData[0];
			public AnimythData[] AnimythReward = new AnimythData[0];
		}

		#endregion

		#region Inspector fields

		[ReadOnly]
		public int ID;
		public Sprite BookMenuVisual;
		public bool SequencedObjectives;
		public Objective[] Objectives = new Objective[0];
		public KeyObjectData[] KeyObjectReward = new KeyObjectData[0];
		public AnimythData[] AnimythReward = new AnimythData[0];

		#endregion

		private static QuestData[] m_quests;

		#region Localization

		public string LocalizationKey
		{
			get { return "QUEST_" + ID.ToString("000"); }
		}

		public string LocalizationNameKey
		{
			get { return LocalizationKey + "_NAME"; }
		}

		public string LocalizedName
		{
			get { return LocalizationManager.Singleton[LocalizationNameKey]; }
		}

		public string LocalizedDescription
		{
			get { return LocalizationManager.Singleton[LocalizationKey + "_DESCRIPTION"]; }
		}

		/// <summary>Text of an objective, by its index in Objectives.</summary>
		public string GetLocalizedObjectiveDescription(int objective)
		{
			return LocalizationManager.Singleton[LocalizationKey + "_OBJECTIVE_" + objective.ToString("00")];
		}

		#endregion

		#region Static Methods

		/// <summary>Null when no quest has this ID.</summary>
		public static QuestData GetQuestById(int id)
		{
			QuestData[] quests = GetAll();
			for (int i = 0; i < quests.Length; ++i)
			{
				if (quests[i].ID == id)
					return quests[i];
			}
			return null;
		}

		/// <summary>Loads only once; later calls reuse the cached array.</summary>
		public static QuestData[] GetAll()
		{
			if (m_quests == null)
				m_quests = Resources.LoadAll<QuestData>("Quests");
			return m_quests;
		}

		#endregion
	}
}
