/*
 * A menu element that can never take focus, because CanGetFocus returns false.
 */
namespace Pankapu {
	public class KaiMenuItem : MenuElement {

		#region Unity Methods

		public override bool CanGetFocus {
			get {
				return false;
			}
		}

		#endregion // Unity Methods

	}
}
