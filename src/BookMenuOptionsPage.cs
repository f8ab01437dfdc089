/*
 * Options page of the book menu. Awake fills the radio elements from the serialized label tables
 * and the current PlayerPreferences values, and subscribes handlers that write each change
 * straight back into PlayerPreferences. It also hides rows that do not apply and shrinks
 * VerticalGroup for each one. Update acts on Validate for the hints, close and quit entries, and
 * Uninitialize saves preferences when the page is left. Opening the hints display disables this
 * page, its container and the book menu controls until the display's Disabled event restores them.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pankapu
{
	public class BookMenuOptionsPage : BookMenuPage
	{
		/// <summary>
		/// Serialized table rows pair a stored preference value with its label, and the array order
		/// becomes the radio option order.
		/// </summary>
		[Serializable]
		public class ControlsDisplayInfo
		{
			public PlayerPreferences.EControlsDisplay Value;
			public LocalizationInfo Label;
		}

		[Serializable]
		public class BoolInfo
		{
			public bool Value;
			public LocalizationInfo Label;
		}

		[Serializable]
		public class SkinInfo
		{
			public AegisDisplay.ESpecialSkin Value;
			public LocalizationInfo Label;
		}

		public MenuContainer Container;
		public BookMenuHintDisplay HintDisplay;
		public RectTransform VerticalGroup;

		#region Items
		[Header("Items")]
		public MenuRadioElement ControlsDisplayItem;
		public MenuRadioElement ControllerVibrationItem;
		public MenuRadioElement MusicItem;
		public MenuRadioElement SoundItem;
		public MenuRadioElement VoiceItem;
		public MenuRadioElement SkinItem;
		public MenuElement HintsButton;
		public MenuElement CloseButton;
		public MenuElement QuitButton;
		#endregion

		#region Values
		[Header("Values")]
		public ControlsDisplayInfo[] ControlsDisplay;
		public BoolInfo[] ControllerVibration;
		public SkinInfo[] Skins;
		#endregion

		#region BookMenuPage
		public override bool CancelButtonClosesMenu { get { return true; } }
		#endregion

		private void Awake ()
		{
			// Raised once per page lifetime in Awake, not on each Initialize.
			Container.DisableCancelButtonCount++;

			for (int i = 0; i < ControlsDisplay.Length; i++)
			{
				var info = ControlsDisplay [i];
				var option = new MenuRadioElementOption ();
				option.Localization = info.Label;
				option.Value = info.Value;
				option.Localized = true;
				ControlsDisplayItem.Options.Add (option);
			}
			// The current preference is seeded before ValueChanged is subscribed, so seeding never
			// runs the handler.
			ControlsDisplayItem.SelectedValue = PlayerPreferences.Singleton.ControlsDisplay;
			ControlsDisplayItem.ValueChanged += OnControlsDisplayChangedEventHandler;

			fillBoolRadio (ControllerVibrationItem, ControllerVibration, PlayerPreferences.Singleton.Vibrations);
			ControllerVibrationItem.ValueChanged += OnControllerVibrationChangedEventHandler;

			fillVolumeRadio (PlayerPreferences.EVolumeType.Music);
			fillVolumeRadio (PlayerPreferences.EVolumeType.Sound);
			fillVolumeRadio (PlayerPreferences.EVolumeType.Voice);


			var skins = PlayerPreferences.Singleton.AvailableSpecialSkins;
			// The skin row appears only when more than one skin is available, and options are
			// added only for table entries found in that available set, in table order.
			SkinItem.gameObject.SetActive (skins.Count > 1);
			if (!SkinItem.gameObject.activeSelf)
			{
				// Each hidden row takes 30 off the group height, so hiding the skin, hints and
				// close rows removes 90 in total.
				VerticalGroup.sizeDelta = new Vector2 (VerticalGroup.sizeDelta.x, VerticalGroup.sizeDelta.y - 30f);
			}
			for (int i = 0; i < Skins.Length; i++)
			{
				var info = Skins [i];
				if (skins.Contains (info.Value))
				{
					var option = new MenuRadioElementOption ();
					option.Localization = info.Label;
					option.Value = info.Value;
					option.Localized = true;
					SkinItem.Options.Add (option);
				}
			}
			SkinItem.SelectedValue = PlayerPreferences.Singleton.SpecialSkin;
			SkinItem.ValueChanged += OnSpecialSkinChangedEventHandler ;

			// Handling Hints button
			if (GameDataManager.Singleton.CurrentData.SeenHints.Count == 0)
			{
				HintsButton.gameObject.SetActive (false);
				VerticalGroup.sizeDelta = new Vector2 (VerticalGroup.sizeDelta.x, VerticalGroup.sizeDelta.y - 30f);
			}


			// Handling Close experimentation button
			if (!InSceneSingleton<GameManager>.Singleton)
			{
				CloseButton.gameObject.SetActive (false);
				VerticalGroup.sizeDelta = new Vector2 (VerticalGroup.sizeDelta.x, VerticalGroup.sizeDelta.y - 30f);
			}
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			Container = null;
			HintDisplay = null;
			VerticalGroup = null;
			ControlsDisplayItem = null;
			ControllerVibrationItem = null;
			MusicItem = null;
			SoundItem = null;
			VoiceItem = null;
			SkinItem = null;
			HintsButton = null;
			CloseButton = null;
			QuitButton = null;
			ControlsDisplay = null;
			ControllerVibration = null;
			Skins = null;
		}

		#region BookMenuPage
		public override void InitializeData ()
		{
		}

		public override void Initialize ()
		{
			Container.HasFocus = true;

			MenuCursor.Singleton.Visible = true;
		}

		public override void Uninitialize ()
		{
			// Saving here persists every change the handlers wrote while the page was open.
			PlayerPreferences.Singleton.Save ();
			Container.HasFocus = false;
		}

		private void Update ()
		{
			// If validate has been pressed
			if (PlayerPreferences.InterfaceInput.Validate.WasPressed && Container.HasFocus)
			{
				// If selected button is Text Hints
				if (Container.SelectedChild == HintsButton)
				{
					// Display hints menu page
					HintDisplay.gameObject.SetActive (true);
					// The handler is the only shown path that re-enables this page, the container
					// and the book menu controls, and it unsubscribes itself.
					HintDisplay.Disabled += onHintDisplayDisabledEventHandler;
					BookMenu.Singleton.ControlsEnabled = false;
					Container.enabled = false;
					// Disabling this component stops Update, so Validate is not processed again
					// while the hints display is open.
					enabled = false;
				}
				// If selected button is Close
				else if (Container.SelectedChild == CloseButton)
				{
					// return to experimentation
					BookMenu.Singleton.FadeOut ();
				}
                else if (Container.SelectedChild == QuitButton)
                {
                    // The quit path saves preferences itself, stops the game, then loads
                    // MainScreen in Single mode, which replaces the loaded scenes.
                    PlayerPreferences.Singleton.Save();
                    GameDataManager.Singleton.StopGame();
                    Loading.LoadScene("MainScreen", LoadSceneMode.Single, true, true);
                }
            }
		}

		private void onHintDisplayDisabledEventHandler (object sender, EventArgs e)
		{
			HintDisplay.Disabled -= onHintDisplayDisabledEventHandler;
			enabled = true;
			Container.enabled = true;
			BookMenu.Singleton.ControlsEnabled = true;
		}

		private void fillBoolRadio (MenuElement element, BoolInfo[] infos, bool selectedValue)
		{
			// The cast means element must be a MenuRadioElement; the options follow the infos
			// array order, and selectedValue chooses among them.
			MenuRadioElement radio = element as MenuRadioElement;
			for (int i = 0; i < infos.Length; i++)
			{
				var info = infos [i];
				var option = new MenuRadioElementOption ();
				option.Localization = info.Label;
				option.Value = info.Value;
				option.Localized = true;
				radio.Options.Add (option);
			}

			radio.SelectedValue = selectedValue;
		}

		private void fillVolumeRadio (PlayerPreferences.EVolumeType volumeType)
		{
			MenuRadioElement element = GetVolumeRadioElement (volumeType) as MenuRadioElement;
			// Eleven options, 0 through 10, each standing for a tenth of full volume.
			for (int i = 0; i <= 10; i++)
			{
				var option = new MenuRadioElementOption ();
				option.Label = i.ToString ();
				option.Value = i;
				option.Localized = false;
				element.Options.Add (option);
			}

			// Maps the stored volume onto an option: 0.73 * 10 = 7.3 rounds to option 7.
			element.SelectedValue = Mathf.RoundToInt (PlayerPreferences.Singleton.GetVolume (volumeType, 1f) * 10f);
			element.ValueChanged += OnVolumeChangedEventHandler;
		}

		public MenuElement GetVolumeRadioElement (PlayerPreferences.EVolumeType volumeType)
		{
			switch (volumeType)
			{
				case PlayerPreferences.EVolumeType.Music:
					{
						return MusicItem;
					}

				case PlayerPreferences.EVolumeType.Sound:
					{
						return SoundItem;
					}

				case PlayerPreferences.EVolumeType.Voice:
					{
						return VoiceItem;
					}
			}

			// Null for any volume type that has no row here.
			return null;
		}

		private void OnControlsDisplayChangedEventHandler (object sender, EventArgs e)
		{
			PlayerPreferences.EControlsDisplay newControlsDisplay = (PlayerPreferences.EControlsDisplay)ControlsDisplayItem.SelectedValue;
			PlayerPreferences.Singleton.ControlsDisplay = newControlsDisplay;
			// The book menu refreshes its page-switch display after the preference changes.
			BookMenu.Singleton.UpdateSwitchPageDisplay ();
		}

		private void OnControllerVibrationChangedEventHandler (object sender, EventArgs e)
		{
			PlayerPreferences.Singleton.Vibrations = (bool)ControllerVibrationItem.SelectedValue;
		}

		private void OnVolumeChangedEventHandler (object sender, EventArgs e)
		{
			MenuRadioElement element = sender as MenuRadioElement;
			// Option 7 becomes volume 0.7, the inverse of the mapping in fillVolumeRadio.
			float volume = (int)element.SelectedValue / 10f;
			Array volumeTypes = Enum.GetValues (typeof (PlayerPreferences.EVolumeType));
			// Finds which volume type the sender belongs to by comparing it with each row from
			// GetVolumeRadioElement, and stops at the first match.
			foreach (PlayerPreferences.EVolumeType volumeType in volumeTypes)
			{
				if (element == GetVolumeRadioElement (volumeType))
				{
					PlayerPreferences.Singleton.SetVolume (volumeType, volume);

					// do a VolumeAction to see how this volume sounds
					VolumeChangeAction action = ActionPool<VolumeChangeAction>.GetAction ();
					action.VolumeType = volumeType;
					action.Value = volume;
					action.Start ();
					return;
				}
			}
		}

		private void OnSpecialSkinChangedEventHandler(object sender, EventArgs e)
		{
			AegisDisplay.ESpecialSkin newSpecialSkin = (AegisDisplay.ESpecialSkin) SkinItem.SelectedValue;
			PlayerPreferences.Singleton.SpecialSkin = newSpecialSkin;

			// Skin displays are refreshed only when a Player instance exists.
			if(Player.Singleton)
			{
				foreach(var display in Player.Singleton.AegisDisplayCollection)
				{
					display.UpdateSpecialSkinDisplay();
				}
			}
		}

		#endregion
	}
}
