/*
 * Base class for book menu pages. It gives each page an identifier, the tab it belongs to, its two
 * halves, a link to the owning menu and a parameter dictionary. Subclasses decide whether Cancel
 * closes the menu and implement data setup, initialization and shutdown, and overrides of
 * OnDestroy call this one to clear the shared references.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	public abstract class BookMenuPage : MonoBehaviour
	{
        #region Public Types

		public enum EIdentifier
		{
			Undefined,

			Memoliths,
			Mytholiths,
			MytholithsDetails,
			Map,
			Inventory,
			Quests,
			Options
		}

		/// <summary>
		/// Same as EIdentifier without MytholithsDetails, so the details page has no tab value of
		/// its own.
		/// </summary>
		public enum ETabIdentifier
		{
			Undefined,

			Memoliths,
			Mytholiths,
			Map,
			Inventory,
			Quests,
			Options
		}

		#endregion

        #region Public Attributes

        public EIdentifier Identifier;
        public ETabIdentifier Tab;
        public GameObject LeftPart;
        public GameObject RightPart;

		#endregion

        #region Public Properties

        public BookMenu RootMenu { get; set; }

		public Dictionary<string, object> Parameters { get; set; }

        public abstract bool CancelButtonClosesMenu { get; }

        #endregion

        #region Public methods

        public abstract void InitializeData();

		public abstract void Initialize();

		public abstract void Uninitialize();

		protected virtual void OnDestroy()
		{
			RootMenu = null;
			LeftPart = null;
			RightPart = null;
		}
		#endregion
    }
}
