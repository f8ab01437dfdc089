/*
 * A PlayMaker action that sets the assigned dialog inactive on entering its state, which removes
 * its bubble through the manager, then finishes at once.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker {
	public class InGameDialogClose : FsmStateAction {

		#region Playmaker Methods

		public override void Reset() {
			Dialog = null;
		}

		public override void OnEnter() {
			Dialog.IsActive = false;

			Finish();
		}

		#endregion // Playmaker Methods

		#region Fields

		public InGameDialog Dialog;

		#endregion // Fields
	}
}
