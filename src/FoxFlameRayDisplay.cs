using UnityEngine;

namespace Pankapu {
	public class FoxFlameRayDisplay : MonoBehaviour {
		public SpriteRenderer[] Bodies;
		private int [] m_initialSortingOrder;

		//**********************************************************

		#region Main

		//**********************************************************

		private void Awake() {
			// Sized for two renderers; a Bodies array longer than two throws in this loop.
			m_initialSortingOrder = new int[2];

			for (int i = 0; i < Bodies.Length; i++) {
				m_initialSortingOrder[i] = Bodies[i].sortingOrder;
			}
		}

		private void OnDestroy() {
			Bodies = null;
		}

		//**********************************************************

		private void OnEnable() {
			for (int i = 0; i < Bodies.Length; i++) {
				SpriteRenderer body = Bodies[i];
				// Restores the stored order, so each enable resets the layers
				// rather than shifting them up again.
				body.sortingOrder = m_initialSortingOrder[i];
			}
		}

		//**********************************************************

		/// <summary>
		/// Increases the sorting order of children.
		/// </summary>
		public void IncreaseSortingOrder() {
			// Every body moves up by the body count, keeping their relative order while lifting
			// the whole ray above others.
			for (int i = 0; i < Bodies.Length; i++) {
				SpriteRenderer body = Bodies[i];
				body.sortingOrder = body.sortingOrder + Bodies.Length;
			}
		}
		#endregion
	}
}
