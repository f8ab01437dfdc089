/*
 * Activates each Item's Target once its Delay, in seconds since the object was enabled, has
 * passed. It then waits until every target has turned itself off, raises End and disables its own
 * object. OnEnable resets the timer and activates zero-delay items at once. Run advances the timer
 * and activates items whose delay has passed, raising LastItemActivated just before the final one.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
	public class GameObjectSequencer : GameElement
	{
		#region Public attributes

		public List<Item> Items;

		public event EventHandler LastItemActivated;
		public event EventHandler End;

		#endregion

		#region Private attributes

		float m_timer;

		EventArgs m_eventArgs = new EventArgs();

		List<int> m_enabledItems = new List<int>();

		#endregion

		#region GameElement implementation

		protected override void OnEnable()
		{
			base.OnEnable();

			m_timer = 0.0f;
			m_enabledItems.Clear();
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].Delay == 0.0f)
				{
					activateItem(i);
				}
			}
		}

		public override void Run()
		{
			base.Run();

			m_timer += Time.deltaTime;

			// On attend que tous les éléments soient terminés pour désactiver l'objet
			if (m_enabledItems.Count == Items.Count)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					if (Items[i].Target.activeSelf)
					{
						return;
					}
				}

				if (End != null)
					End(this, m_eventArgs);

				gameObject.SetActive(false);
			}
			else
			{
				for (int i = 0; i < Items.Count; i++)
				{
					// The test is strictly greater, so an item whose delay equals the elapsed time
					// waits one more frame.
					if (m_timer > Items[i].Delay && m_enabledItems.Contains(i) == false)
					{
						// A count of Items.Count - 1 means this is the last pending item. If every
						// item has zero delay, they are all activated in OnEnable and this event
						// is never raised.
						if (m_enabledItems.Count == Items.Count - 1 && LastItemActivated != null)
						{
							LastItemActivated(this, m_eventArgs);
						}

						activateItem(i);
					}
				}
			}
		}

		#endregion

		void activateItem(int index)
		{
			Item item = Items[index];

			// On l'active
			item.Target.SetActive(true);

			// On l'ajoute dans la liste des items activés
			m_enabledItems.Add(index);
		}

		[Serializable]
		public class Item
		{

			public GameObject Target;
			public float Delay;
		}
	}
}
