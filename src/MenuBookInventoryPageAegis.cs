/*
 * Aegis entry in the inventory page list: its image uses SelectedColor or UnselectedColor
 * according to IsSelected. The colour is applied in Awake and again after each selection change.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Pankapu
{
	public class MenuBookInventoryPageAegis : MenuElement
	{
		#region Public Attributes

		public EAegisType Aegis;
		public Image Image;

		public Color SelectedColor = Color.white;
		public Color UnselectedColor = new Color(0.3f, 0.3f, 0.3f, 1);

		#endregion

		#region Unity

		void Awake()
		{
			updateSelected();
		}

		#endregion

		#region Protected Methods

		protected override void IsSelectedChanged()
		{
			base.IsSelectedChanged();
			updateSelected();
		}

		#endregion

		#region private Methods

		private void updateSelected()
		{
			Image.color = IsSelected == true ? SelectedColor : UnselectedColor;
		}

		#endregion
	}
}
