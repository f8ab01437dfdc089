/*
 * A PlayMaker action that passes its localization to the assigned dialog on entering, then
 * finishes at once.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker {
	public class InGameDialogSetText : FsmStateAction {

		#region Playmaker Methods
		
		public override void Reset() {
			Dialog = null;

			// Reset creates fresh localization data with a Level group, so a new action starts
			// with a group already set.
			Localization = new LocalizationInfo();
			Localization.Group = new LocalizationGroup();
			Localization.Group.Type = LocalizationGroup.EType.Level;
		}

		public override void OnEnter() {
			Dialog.SetText(Localization);
			
			Finish();
		}

		#endregion // Playmaker Methods

		#region Fields

		public InGameDialog Dialog;
		public LocalizationInfo Localization;

		#endregion // Fields

	}
}
