/*
 * Marks a point in the world that owns a speech bubble and registers it with InGameDialogManager
 * while it is active. The IsActive setter calls the manager only when the value actually changes:
 * AddItem on activation, RemoveItem on deactivation. With ActivateWhenVisible set, Update switches
 * activity each frame from whether the point lies inside the camera viewport. SetText stores new
 * localization and either activates the dialog or asks the manager to refresh the displayed text.
 */
using UnityEngine;

namespace Pankapu {

	public class InGameDialog : MonoBehaviour {

		#region Properties

		public Transform Transform {
			get {
				if (m_transform == null) {
					// The Transform is looked up on first access and cached for the frame-by-frame
					// position queries.
					m_transform = GetComponent<Transform>();
				}
				return m_transform;
			}
		}

		public bool IsActive {
			get {
				return m_isActive;
			}
			set {
				bool previous = m_isActive;
				m_isActive = value;

				// Comparing with the old value keeps repeated identical sets, such as the one
				// Update makes every frame, from adding the dialog twice or removing it when it is
				// not registered.
				if (previous != IsActive) {
					if (IsActive) {
						InSceneSingleton<InGameDialogManager>.Singleton.AddItem(this);
					} else {
						InSceneSingleton<InGameDialogManager>.Singleton.RemoveItem(this);
					}
				}
			}
		}

		#endregion // Properties

		#region Unity Methods

		void OnDisable() {
			// During application shutdown the manager is not called; at all other times, disabling
			// the object unregisters its bubble.
			if (!m_applicationIsQuitting) {
				IsActive = false;
			}
		}

		void Update() {
			if (ActivateWhenVisible) {
				Vector3 viewportPosition = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.WorldToViewportPoint(Transform.position);
				// Viewport coordinates run from 0 to 1 on both axes, edges included; a point at x
				// 1.01 counts as off screen and deactivates the dialog.
				IsActive = viewportPosition.x >= 0 && viewportPosition.x <= 1 && viewportPosition.y >= 0 && viewportPosition.y <= 1;
			}
		}

		void OnApplicationQuit() {
			m_applicationIsQuitting = true;
		}

		#endregion // Unity Methods

		#region Methods

		public void SetText(LocalizationInfo localization) {
			Localization = localization;

			// An inactive dialog becomes active, which makes the manager create a display with the
			// new text; an active one only has its text refreshed.
			if (!IsActive) {
				IsActive = true;
			} else {
				InSceneSingleton<InGameDialogManager>.Singleton.UpdateItem(this);
			}
		}

		public void Activate() {
			IsActive = true;
		}

		public void Desactivate() {
			IsActive = false;
		}

		#endregion // Methods

		#region Fields

		private Transform m_transform;

		// Inspector

		public EInGameDialogType Type;
		public LocalizationInfo Localization;
		public bool ActivateWhenVisible = true;
		public bool TailVisible = true;

		// Others

		private bool m_applicationIsQuitting;
		private bool m_isActive;

		#endregion // Fields

	}

}
