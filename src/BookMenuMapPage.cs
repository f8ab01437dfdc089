/*
 * Book page that hands its data setup, initialization and shutdown calls to its map, and lets
 * Cancel close the menu only while the current chapter's Validation component is not active and
 * enabled.
 */
using UnityEngine;

namespace Pankapu
{
	public class BookMenuMapPage : BookMenuPage
	{
		#region Public Attributes

		public BookMenuMapPageMap Map;
		#endregion

		#region Public Properties

		public override bool CancelButtonClosesMenu
		{
			get { return Map.CurrentChapter.Validation.isActiveAndEnabled == false; }
		}
		#endregion

		#region Unity

		void Awake()
		{
		}

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Map = null;
        }

		#endregion

		#region Public Methods
		public override void InitializeData()
		{
			Map.InitializeData();
		}

		public override void Initialize()
		{
			Map.Initialize();
		}

		public override void Uninitialize()
		{
			Map.Unitialize();
		}
		#endregion
	}
}
