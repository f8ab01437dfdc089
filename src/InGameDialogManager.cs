/*
 * Pairs each active InGameDialog with a pooled InGameDialogDisplay, keeping two parallel lists in
 * the same order, so index i of one matches index i of the other. AddItem takes a display from the
 * pool chosen by the dialog's Type; RemoveItem fades that display out and drops the pair. LateRun
 * places every display by projecting its dialog's world position into the Container rect. Text is
 * given to displays only after LevelStart; displays added earlier get their text when that event
 * arrives.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu {

	public class InGameDialogManager : InSceneSingleton<InGameDialogManager> {

		#region Unity Methods

		public override void AwakeImpl() {
			// One pool per prefab; a dialog's Type cast to int selects the pool, so every
			// EInGameDialogType value used needs a prefab at that index.
			m_pools = new MonoBehaviourPool<InGameDialogDisplay>[Prefabs.Length];
			for (int i = 0; i < Prefabs.Length; ++i) {
				m_pools[i] = new MonoBehaviourPool<InGameDialogDisplay>(
                    Prefabs[i],
					1,
					true,
					DialogContainer
				);
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			Prefabs = null;
			Container = null;
			DialogContainer = null;

			if (m_pools != null) {
				for (int i = 0; i < m_pools.Length; ++i) {
					// The pools are destroyed here together with the manager.
					m_pools[i].Destroy();
				}
				m_pools = null;
			}

			m_items = null;
			m_displayedItem = null;
		}

		void OnEnable() {
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, onLevelStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Display, onLevelEndEventHandler);
		}

		void OnDisable() {
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, onLevelStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Display, onLevelEndEventHandler);
		}

		#endregion // Unity Methods

		#region Methods

		/// <summary>
		/// The viewport position is shifted so that the screen centre becomes 0, then scaled by the
		/// container's size. Example: viewport (0.75, 0.5) becomes (0.25, 0), which in a 1920 wide
		/// rect gives x 480, y 0, an offset from the container's centre.
		/// </summary>
		public void LateRun() {
			for (int i = 0; i < m_items.Count; ++i) {
				InGameDialog dialog = m_items[i];
				InGameDialogDisplay display = m_displayedItem[i];

				Vector3 position = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.WorldToViewportPoint(
					dialog.Transform.position
				);

				position.x -= 0.5f;
				position.y -= 0.5f;

				Rect rect = Container.rect;
				position.x *= rect.width;
				position.y *= rect.height;

				display.RectTransform.anchoredPosition = position;

				display.CheckPosition(rect);
			}
		}

		public void UpdateItem(InGameDialog item) {
			// A dialog that is not registered gives -1 and is ignored.
			int index = m_items.IndexOf(item);
			if (index != -1) {
				m_displayedItem[index].Text = LocalizationManager.Singleton[item.Localization];
			}
		}

		public void AddItem(InGameDialog item) {
			m_items.Add(item);

			InGameDialogDisplay display = m_pools[(int)item.Type].GetObject();
			// Activated at once (hidden until its text fades it in), so the pool does not hand it out again.
			display.gameObject.SetActive(true);
			// Before the level starts, the display stays active but receives no text;
			// onLevelStartEventHandler fills it in.
			if (m_levelStarted) {
				display.Text = LocalizationManager.Singleton[item.Localization];
			}
			// Set after Text, yet still in time, because the fade-in reads TailVisible in Update,
			// not when the text is assigned.
			display.TailVisible = item.TailVisible;

			m_displayedItem.Add(display);
		}

		public void RemoveItem(InGameDialog item) {
			// The index is read before removal so the matching display can be taken from the
			// parallel list. The dialog must be registered, which holds when IsActive changes from
			// true.
			int index = m_items.IndexOf(item);

			m_items.Remove(item);

			InGameDialogDisplay display = m_displayedItem[index];

			// The display is not returned here; its fade-out deactivates it when finished.
			display.FadeOut();

			m_displayedItem.RemoveAt(index);
		}

		#endregion // Methods

		#region Private Methods

		private void onLevelStartEventHandler(PankapuEventArgs args) {
			m_levelStarted = true;

			// Gives text to every display that was added while the level had not started.
			for (int i = 0; i < m_items.Count; ++i) {
				m_displayedItem[i].Text = LocalizationManager.Singleton[m_items[i].Localization];
			}
		}

		private void onLevelEndEventHandler(PankapuEventArgs args) {
			// Only the flag is cleared; displays that are already showing stay until their dialogs
			// deactivate.
			m_levelStarted = false;
		}

		#endregion // Private Methods

		#region Fields

		public InGameDialogDisplay[] Prefabs;
		public RectTransform Container;
		public RectTransform DialogContainer;

		private MonoBehaviourPool<InGameDialogDisplay>[] m_pools;
		private bool m_levelStarted;

		private List<InGameDialog> m_items = new List<InGameDialog>();
		private List<InGameDialogDisplay> m_displayedItem = new List<InGameDialogDisplay>();

		#endregion // Fields

	}
}
