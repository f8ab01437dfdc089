/*
 * Grid cell for one nebula: it shows the nebula's BookMenuVisual and recolours it whenever data,
 * visibility or selection changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	public class BookMenuInventoryPageWeaponListItem : BookMenuBaseItem<NebulaData>
	{
		#region Public Attributes

		public Image Display;
		#endregion

		#region Protected Methods

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			Display = null;
		}

		protected override void fillWithData()
		{
			Display.sprite = Data.BookMenuVisual;
			updateDisplayColor();
		}

		protected override void updateVisibleState()
		{
			base.updateVisibleState();
			updateDisplayColor();
		}

		protected override void IsSelectedChanged()
		{
			base.IsSelectedChanged();
			this.updateDisplayColor();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// A visible cell uses SelectedColor or UnselectedColor; a hidden cell is made fully
		/// transparent.
		/// </summary>
		private void updateDisplayColor()
		{
			if(Visible == true)
				Display.color = IsSelected == true ? SelectedColor : UnselectedColor;
			else
				Display.color = new Color(1,1,1,0);
		}
		#endregion
	}
}
