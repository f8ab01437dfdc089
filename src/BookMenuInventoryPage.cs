/*
 * Drives the inventory book page, where a list of three aegis entries leads into a grid of caught
 * nebulas for the selected aegis. Selecting an aegis updates its title, weapon description, forge
 * icon and forge count. Validate moves focus from the aegis list into the nebula grid, and Cancel
 * moves it back. The grid's focus and selection events then show or hide the details of the chosen
 * nebula.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	public class BookMenuInventoryPage : BookMenuPage
	{
		#region Public Attributes

		//! The menu container of the aegis.
		public MenuContainer AegisList;
		
		//! The Nebula childs.
		public BookMenuInventoryPageWeaponList NebulaList;

		//! The root object of the info.
		public GameObject WeaponDetails;

		//! The aegis title (e.g. Bravery).
		public LocalizedUIText AegisTitle;
		
		//! The weapon name (set according to the aegis).
		public LocalizedUIText WeaponTitle;

		//! The weapon description (set according to the aegis).
		public Text WeaponDescription;

        public AnimythData UnlockArdour;
        public AnimythData UnlockFaith;
        public AnimythData SwordThrowAnimyth;
        public AnimythData RodeoAttackAnimyth;
        public AnimythData ExplosionAnimyth;

		[Header("Forges")]
		
		public Sprite ForgeIconBravery;
		public Sprite ForgeIconArdour;
		public Sprite ForgeIconFaith;

		public Image ForgesIconDisplay;

		public Text ForgesCount;

		#endregion

		#region Public Properties

		/// <summary>
		/// The menu closes on Cancel only when no aegis entry has focus and the nebula grid is
		/// unfocused; otherwise Cancel is handled by this page's own navigation.
		/// </summary>
		public override bool CancelButtonClosesMenu
		{
			get
			{
				return AegisList.FocusedChild == null && NebulaList.HasFocus == false;
			}
		}

		#endregion

		#region Private Attributes

        /// <summary>
        /// Makes checkAegisAndNebulas run once per instance, even though both InitializeData and
        /// Initialize call it.
        /// </summary>
        private bool m_checked = false;

		/// <summary>
		/// Tells Update whether Validate may open the nebula grid for a given aegis; Update reads
		/// it by key, so it relies on checkAegisAndNebulas having filled the entry.
		/// </summary>
		private Dictionary<EAegisType, bool> m_hasNebula = new Dictionary<EAegisType, bool>();
	
		#endregion

		#region Unity

		void Awake()
		{			
			WeaponDetails.SetActive(false);
			
			// Both lists get DisableCancelButtonCount raised, and this page subscribes to their
			// selection and focus events so it can keep the details panel in sync.
			AegisList.DisableCancelButtonCount++;
			AegisList.SelectedChildChanged += OnAegisListSelectedChangedEventHandler;
			NebulaList.DisableCancelButtonCount++;
			NebulaList.GotFocus += OnNebulaListGotFocus;
			NebulaList.LostFocus+= OnNebulaListLostFocus;
			NebulaList.SelectedContentChanged += OnNebulaListSelectedContentChanged;
		}

        /// <summary>
        /// Drops every reference held by this page after the base class clears its own fields.
        /// </summary>
        protected override void OnDestroy()
		{
			base.OnDestroy();

			AegisList = null;
			NebulaList = null;

			WeaponDetails = null;
			AegisTitle = null;
			WeaponTitle = null;
			WeaponDescription = null;

			UnlockArdour = null;
			UnlockFaith = null;
			SwordThrowAnimyth = null;
			RodeoAttackAnimyth = null;
			ExplosionAnimyth = null;

			ForgeIconBravery = null;
			ForgeIconArdour = null;
			ForgeIconFaith = null;

			ForgesIconDisplay = null;
			ForgesCount = null;

			m_hasNebula = null;
        }

        void checkAegisAndNebulas()
        {
            if (m_checked)
                return;

            m_checked = true;

			//Check the aegis
			m_hasNebula[EAegisType.Bravery] = GameDataManager.Singleton.CurrentData.CaughtNebulas.Count > 0;
			// All three aegis get the same flag, which becomes true as soon as any nebula is
			// caught, whatever its aegis.
			m_hasNebula[EAegisType.Ardour] = GameDataManager.Singleton.CurrentData.CaughtNebulas.Count > 0;
			m_hasNebula[EAegisType.Faith] = GameDataManager.Singleton.CurrentData.CaughtNebulas.Count > 0;

            // Aegis entries 1 and 2 are turned off, image included, until the animyth named by
            // UnlockArdour or UnlockFaith has been caught.
            if (GameDataManager.Singleton.HasCaughtAnimyth(UnlockArdour.ID) == false)
            {
                AegisList.Childs[1].enabled = false;
                (AegisList.Childs[1] as MenuBookInventoryPageAegis).Image.enabled = false;
            }

            if (GameDataManager.Singleton.HasCaughtAnimyth(UnlockFaith.ID) == false)
            {
                AegisList.Childs[2].enabled = false;
                (AegisList.Childs[2] as MenuBookInventoryPageAegis).Image.enabled = false;
            }
        }

		public override void InitializeData()
		{
            checkAegisAndNebulas();

            // selectAegis activates WeaponDetails, so it is hidden again right after, leaving the
            // page open on Bravery with no details shown.
            selectAegis(EAegisType.Bravery);
			WeaponDetails.SetActive(false);
		}

		#endregion

		public override void Initialize()
		{
            checkAegisAndNebulas();

            AegisList.HasFocus = true;
			MenuCursor.Singleton.Visible = true;
		}

		public override void Uninitialize()
		{
			AegisList.HasFocus = false;
			NebulaList.HasFocus = false;
		}

		#region Unity

		void Update()
		{
			//Display nebulas
			if(PlayerPreferences.InterfaceInput.Validate.WasPressed == true)
			{
				// Focus moves into the nebula grid only from the aegis list. The current aegis
				// entry is stored as the default child, so focus can return to it.
				if(m_hasNebula[NebulaList.Aegis] == true)
				{
					if(AegisList.HasFocus == true)
					{
						AegisList.DefaulChild = AegisList.SelectedChild;
						AegisList.HasFocus = false;
						NebulaList.HasFocus = true;
					}
				}
			}

			if(PlayerPreferences.InterfaceInput.Cancel.WasPressed == true)
			{
				if(NebulaList.HasFocus == true)
				{
					// The current nebula is stored as the default content before focus returns to
					// the aegis list.
					NebulaList.DefaultContent = NebulaList.SelectedContent;
					NebulaList.HasFocus = false;
					AegisList.HasFocus = true;
				}
			}
		}
		#endregion

		#region Handlers

		private void OnAegisListSelectedChangedEventHandler(object sender, System.EventArgs e)
		{
			if(AegisList.SelectedChild != null)
			{
				MenuBookInventoryPageAegis bookPageAegis = AegisList.SelectedChild as MenuBookInventoryPageAegis;
				this.selectAegis(bookPageAegis.Aegis);
			}
		}

		/// <summary>
		/// Maps the aegis to child index 0, 1 or 2, with any other value falling back to 0, and
		/// marks only that child selected. It builds localization keys from the upper-cased enum
		/// name, for example Ardour gives "AEGISNAME_ARDOUR". It then points the nebula grid at
		/// this aegis and fills the title, description and forge counter.
		/// </summary>
		private void selectAegis(EAegisType aegis)
		{
			int index = 0;
			
			switch(aegis)
			{
				case EAegisType.Bravery: index = 0; break;
				case EAegisType.Ardour: index = 1; break;
				case EAegisType.Faith: index = 2; break;
			}
			
			for(int i = 0; i < 3; i++)
				AegisList.Childs[i].IsSelected = (i == index);
			
			string aegisTitle = "AEGISNAME_" + aegis.ToString().ToUpperInvariant();
			string aegisDescritption = "AEGISDESCRIPTION_" + aegis.ToString().ToUpperInvariant();
			
			AegisTitle.Localization.Key = aegisTitle;
			AegisTitle.UpdateText(false);
			
			NebulaList.Aegis = aegis;
			WeaponDetails.SetActive(true);
			WeaponTitle.Localization.Key = aegisTitle;
			WeaponTitle.UpdateText(false);
			
			string description = LocalizationManager.Singleton[aegisDescritption];
			GameDataManager.GameData gameData = GameDataManager.Singleton.CurrentData;
			
			if(description != string.Empty && aegis == EAegisType.Bravery)
			{
				var arrayDescription = description.Split('\n');
				description = arrayDescription[0];
				
				//Modify the description with the caught SwordThrow, Explosion and RodeoAttack forges
				if(gameData.CaughtAnimyths.Contains(SwordThrowAnimyth.ID) && arrayDescription.Length > 1)	
					description += '\n' + arrayDescription[1];
				
				if(gameData.CaughtAnimyths.Contains(ExplosionAnimyth.ID) && arrayDescription.Length > 2)
					description += '\n' + arrayDescription[2];
				
				if(gameData.CaughtAnimyths.Contains(RodeoAttackAnimyth.ID) && arrayDescription.Length > 3)
					description += '\n' + arrayDescription[3];
			}
			
			WeaponDescription.text = description;
			
			// Counts every forge animyth of this aegis to get the total shown after the slash.
			AnimythData[] animyths = AnimythData.GetAll(0);
			int count = 0;
			for(int i = 0; i < animyths.Length; i++)
			{
				if(animyths[i].Type == EAnimythType.Forge && animyths[i].Aegis == aegis)
					count++;
			}
			
			switch(aegis)
			{
				case EAegisType.Bravery: ForgesIconDisplay.sprite = ForgeIconBravery; break;
				case EAegisType.Ardour: ForgesIconDisplay.sprite = ForgeIconArdour; break;
				case EAegisType.Faith: ForgesIconDisplay.sprite = ForgeIconFaith; break;
			}
			// Shows caught over total with two digits each, for example 3 of 12 gives "03/12".
			ForgesCount.text = gameData.GetAnimythsCount(EAnimythType.Forge, aegis).ToString("00") + "/" + count.ToString("00");
		}

		/// <summary>
		/// Leaving the grid clears its selection, which through the change handler hides
		/// WeaponDetails.
		/// </summary>
		private void OnNebulaListLostFocus(object sender, System.EventArgs e)
		{
			BookMenuInventoryPageWeaponList nebulasList = sender as BookMenuInventoryPageWeaponList;
			nebulasList.SelectContent(null, true);
		}

		/// <summary>
		/// Entering the grid selects its first cell, if there is one, so details appear at once.
		/// </summary>
		private void OnNebulaListGotFocus(object sender, System.EventArgs e)
		{
			BookMenuInventoryPageWeaponList nebulasList = sender as BookMenuInventoryPageWeaponList;
			if(nebulasList.Content.Length > 0)
				nebulasList.SelectContent(nebulasList.Content[0,0], true);
		}

		private void OnNebulaListSelectedContentChanged(object sender, System.EventArgs e)
		{
			BookMenuInventoryPageWeaponList nebulasList = sender as BookMenuInventoryPageWeaponList;
			this.updateNebulaDisplay(nebulasList.SelectedContent);
		}

		/// <summary>
		/// A null selection hides the details panel; otherwise the panel shows the nebula's
		/// localized name and description.
		/// </summary>
		private void updateNebulaDisplay(NebulaData selectedNebula)
		{
			//Select something
			if(selectedNebula != null)
			{
				WeaponDetails.SetActive(true);
				WeaponTitle.Localization.Key = selectedNebula.LocalizationKeyName;
				WeaponTitle.UpdateText(false);
				WeaponDescription.text = selectedNebula.LocalizedDescription;
			}
			else
				WeaponDetails.SetActive(false);
		}

		#endregion
	}
}
