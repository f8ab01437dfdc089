using System;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// The main quests in the order they are given: a new game starts the first, and completing
	/// one starts the next.
	/// </summary>
	public class MainQuestOrder : ScriptableObject
	{
		public QuestData[] Order = new QuestData[0];

		private static MainQuestOrder s_singleton;

		/// <summary>Loaded once from the resources.</summary>
		public static MainQuestOrder Singleton
		{
			get
			{
				if (s_singleton == null)
					s_singleton = Resources.Load<MainQuestOrder>("MainQuestOrder");
				return s_singleton;
			}
		}

		/// <summary>The quest after the given one, or null after the last or for a side quest.</summary>
		public QuestData GetNextQuest(QuestData quest)
		{
			int index = Array.IndexOf(Order, quest);
			if (index < 0 || index + 1 >= Order.Length)
				return null;
			return Order[index + 1];
		}
	}
}
