/*
 * Keeps the settings in one lazily created instance and the two action sets in lazily created
 * statics. The setters only store values: Save writes them to PlayerPrefs, and graphics changes
 * reach the engine through ApplyGraphicalPreferences, which Load also calls at its end. Load keeps
 * the value already held for every key it does not find. The game bindings take their own path:
 * GameActions reads them when it is built, and SaveBindings writes them apart from Save.
 */
using System.Collections.Generic;
using UnityEngine;
using InControl;

namespace Pankapu
{
	/// <summary>
	/// The player's settings, kept in PlayerPrefs so they survive a restart: language, controls
	/// display, circle control, vibrations, skin, volumes and graphics, plus the two input action
	/// sets (game and interface) whose bindings are saved too. Load reads every value (missing ones
	/// keep their defaults) and applies the graphics ones; Save writes them all.
	/// </summary>
	public class PlayerPreferences
	{
		#region Inner Types

		/// <summary>
		/// Load and Save build each volume key from VOLUME_KEY and the member's name, so Music
		/// gives "VolumeMusic", and renaming a member leaves its saved volume unread.
		/// </summary>
		public enum EVolumeType
		{
			Music,
			Sound,
			Voice,
		}

		/// <summary>
		/// Stored as its int value, so reordering or inserting members changes which display a
		/// saved value maps to.
		/// </summary>
		public enum EControlsDisplay
		{
			Keyboard,
			XBOX_360,
			XBOX_ONE,
			PS,
			SWITCH,

			// Names the gamepad detection uses.
			XBox = XBOX_ONE,
			/// <summary>
			/// XBox and PlayStation are aliases, not extra members: they equal XBOX_ONE and PS and
			/// are saved as the same int.
			/// </summary>
			PlayStation = PS,
		}

		public enum ECircleControl
		{
			Rotation,
			Direction,
		}

		/// <summary>An action set that begins with the four moves (named prefix + "MoveLeft"...), bound to the arrows, and their two-axis Move.</summary>
		public abstract class MoveActions : PlayerActionSet
		{
			public PlayerAction MoveLeft;
			public PlayerAction MoveRight;
			public PlayerAction MoveDown;
			public PlayerAction MoveUp;
			public PlayerTwoAxisAction Move;

			/// <summary>
			/// The prefix keeps the move action names of the two sets apart: the game set passes an
			/// empty string, giving "MoveLeft", and the interface set gives "InterfaceMoveLeft".
			/// </summary>
			protected MoveActions(string prefix)
			{
				MoveLeft = CreatePlayerAction(prefix + "MoveLeft");
				MoveRight = CreatePlayerAction(prefix + "MoveRight");
				MoveDown = CreatePlayerAction(prefix + "MoveDown");
				MoveUp = CreatePlayerAction(prefix + "MoveUp");
				// The two-axis action takes negative x, positive x, negative y and positive y in
				// that order, so left and down read as negative.
				Move = CreateTwoAxisPlayerAction(MoveLeft, MoveRight, MoveDown, MoveUp);

				// Both sets get the same arrow defaults; each subclass adds its own actions and
				// defaults after this constructor has run.
				MoveLeft.AddDefaultBinding(Key.LeftArrow);
				MoveRight.AddDefaultBinding(Key.RightArrow);
				MoveDown.AddDefaultBinding(Key.DownArrow);
				MoveUp.AddDefaultBinding(Key.UpArrow);
			}
		}

		/// <summary>Actions of the player's character.</summary>
		public class GameActions : MoveActions
		{
			public PlayerAction Jump;
			public PlayerAction BaseAttack;
			public PlayerAction SpecialAttack;
			public PlayerAction Block;
			public PlayerAction PreviousAegis;
			public PlayerAction NextAegis;
			public PlayerAction NebulaUp;
			public PlayerAction NebulaDown;
			public PlayerAction NebulaLeft;
			public PlayerAction NebulaRight;
			public PlayerAction SwitchCircleControl;

			public GameActions()
				: base(string.Empty)
			{
				Jump = CreatePlayerAction("Jump");
				BaseAttack = CreatePlayerAction("BaseAttack");
				SpecialAttack = CreatePlayerAction("SpecialAttack");
				Block = CreatePlayerAction("Block");
				PreviousAegis = CreatePlayerAction("PreviousAegis");
				NextAegis = CreatePlayerAction("NextAegis");
				NebulaUp = CreatePlayerAction("NebulaUp");
				NebulaDown = CreatePlayerAction("NebulaDown");
				NebulaLeft = CreatePlayerAction("NebulaLeft");
				NebulaRight = CreatePlayerAction("NebulaRight");
				SwitchCircleControl = CreatePlayerAction("SwitchCircleControl");

				Jump.AddDefaultBinding(Key.Space);
				BaseAttack.AddDefaultBinding(Key.X);
				SpecialAttack.AddDefaultBinding(Key.C);
				Block.AddDefaultBinding(Key.V);
				// A and S are also the interface set's PreviousPage and NextPage defaults; the two
				// sets are separate, so the same keys serve both.
				PreviousAegis.AddDefaultBinding(Key.A);
				NextAegis.AddDefaultBinding(Key.S);
				NebulaUp.AddDefaultBinding(Key.I);
				NebulaDown.AddDefaultBinding(Key.K);
				NebulaLeft.AddDefaultBinding(Key.J);
				NebulaRight.AddDefaultBinding(Key.L);
				SwitchCircleControl.AddDefaultBinding(Key.Tab);

				// Saved bindings are read only after every action and its default exist, so Load
				// can replace the defaults; an empty or missing string keeps the defaults.
				string saved = PlayerPrefs.GetString(BINDINGS_KEY, string.Empty);
				if (!string.IsNullOrEmpty(saved))
				{
					Load(saved);
				}
			}

			/// <summary>Keeps the player's remapped bindings for the next start.</summary>
			public void SaveBindings()
			{
				// Save here is the action set's own, returning its bindings as a string, not
				// PlayerPreferences.Save; PlayerPrefs.Save then writes them to disk at once.
				PlayerPrefs.SetString(BINDINGS_KEY, Save());
				PlayerPrefs.Save();
			}
		}

		/// <summary>Actions of the menus.</summary>
		public class InterfaceActions : MoveActions
		{
			public PlayerAction Validate;
			public PlayerAction Cancel;
			public PlayerAction Pause;
			public PlayerAction PreviousPage;
			public PlayerAction NextPage;

			public InterfaceActions()
				: base("Interface")
			{
				Validate = CreatePlayerAction("Validate");
				Cancel = CreatePlayerAction("Cancel");
				Pause = CreatePlayerAction("Pause");
				PreviousPage = CreatePlayerAction("PreviousPage");
				NextPage = CreatePlayerAction("NextPage");

				Validate.AddDefaultBinding(Key.Return);
				Cancel.AddDefaultBinding(Key.Backspace);
				Pause.AddDefaultBinding(Key.Escape);
				PreviousPage.AddDefaultBinding(Key.A);
				NextPage.AddDefaultBinding(Key.S);
			}
		}

		#endregion

		#region Constants

		private const string BINDINGS_KEY = "GameBindings";
		private const string LANGUAGE_KEY = "Language";
		private const string CONTROLS_DISPLAY_KEY = "ControlsDisplay";
		private const string CIRCLE_CONTROL_KEY = "CircleControl";
		private const string VIBRATIONS_KEY = "Vibrations";
		private const string SPECIAL_SKIN_KEY = "SpecialSkin";
		/// <summary>
		/// Prefix of the three volume keys; the volume type's name is appended to it.
		/// </summary>
		private const string VOLUME_KEY = "Volume";
		private const string RESOLUTION_WIDTH_KEY = "ResolutionWidth";
		private const string RESOLUTION_HEIGHT_KEY = "ResolutionHeight";
		private const string RESOLUTION_REFRESH_RATE_KEY = "ResolutionRefreshRate";
		private const string FULLSCREEN_KEY = "Fullscreen";
		private const string VSYNC_KEY = "VSync";
		private const string ANTIALIASING_KEY = "Antialiasing";

		#endregion

		#region Static

		private static PlayerPreferences s_singleton;
		private static GameActions s_gameInput;
		private static InterfaceActions s_interfaceInput;

		/// <summary>
		/// Creating the instance sets defaults only; nothing is read from PlayerPrefs until a
		/// caller runs Load.
		/// </summary>
		public static PlayerPreferences Singleton
		{
			get
			{
				if (s_singleton == null)
				{
					s_singleton = new PlayerPreferences();
				}
				return s_singleton;
			}
		}

		/// <summary>
		/// Built on first access, which is when the saved game bindings are read from PlayerPrefs.
		/// </summary>
		public static GameActions GameInput
		{
			get
			{
				if (s_gameInput == null)
				{
					s_gameInput = new GameActions();
				}
				return s_gameInput;
			}
		}

		public static InterfaceActions InterfaceInput
		{
			get
			{
				if (s_interfaceInput == null)
				{
					s_interfaceInput = new InterfaceActions();
				}
				return s_interfaceInput;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Holds only the volumes loaded or set; a missing type is neither written by Save nor
		/// found by GetVolume, which then returns the caller's default.
		/// </summary>
		private Dictionary<EVolumeType, float> m_volumes = new Dictionary<EVolumeType, float>();
		/// <summary>
		/// Width 0, the default until a resolution is chosen or loaded, tells
		/// ApplyGraphicalPreferences to leave the screen as it is.
		/// </summary>
		private int m_resolutionWidth;
		private int m_resolutionHeight;
		private int m_resolutionRefreshRate;
		private bool m_fullscreen = true;
		private bool m_vSync = true;
		private int m_antialiasing;

		#endregion

		#region Properties

		public ELanguage Language { get; set; }
		public EControlsDisplay ControlsDisplay { get; set; }
		public ECircleControl CircleControl { get; set; }
		public bool Vibrations { get; set; }
		public AegisDisplay.ESpecialSkin SpecialSkin { get; set; }

		/// <summary>Skins the player may choose; the regular one is always there.</summary>
		public List<AegisDisplay.ESpecialSkin> AvailableSpecialSkins { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Private, so the only instance is the one Singleton creates.
		/// </summary>
		private PlayerPreferences()
		{
			Language = ELanguage.en;
			ControlsDisplay = EControlsDisplay.Keyboard;
			CircleControl = ECircleControl.Rotation;
			Vibrations = true;
			SpecialSkin = AegisDisplay.ESpecialSkin.None;
			// The regular skin is put in the list here, so Load's fallback to None names a skin
			// that is in the list.
			AvailableSpecialSkins = new List<AegisDisplay.ESpecialSkin>() { AegisDisplay.ESpecialSkin.None };
			// Until the player chooses, the graphics settings are the engine's own.
			m_vSync = QualitySettings.vSyncCount > 0;
			m_antialiasing = QualitySettings.antiAliasing;
		}

		#endregion

		#region Load and save

		public void Load()
		{
			// Each read falls back to the value already held, so a key that was never saved keeps
			// the constructor default.
			Language = (ELanguage)PlayerPrefs.GetInt(LANGUAGE_KEY, (int)Language);
			ControlsDisplay = (EControlsDisplay)PlayerPrefs.GetInt(CONTROLS_DISPLAY_KEY, (int)ControlsDisplay);
			CircleControl = (ECircleControl)PlayerPrefs.GetInt(CIRCLE_CONTROL_KEY, (int)CircleControl);
			Vibrations = PlayerPrefs.GetInt(VIBRATIONS_KEY, Vibrations ? 1 : 0) != 0;
			// The skin is checked against the list as it stands when Load runs: a saved skin not
			// in it at that moment, even one added to the list later, becomes None.
			SpecialSkin = (AegisDisplay.ESpecialSkin)PlayerPrefs.GetInt(SPECIAL_SKIN_KEY, (int)SpecialSkin);
			// A skin that is not available any more falls back to the regular one.
			if (!AvailableSpecialSkins.Contains(SpecialSkin))
			{
				SpecialSkin = AegisDisplay.ESpecialSkin.None;
			}

			// Only types with a saved key are copied in, so a volume never saved stays absent
			// rather than becoming 0.
			foreach (EVolumeType volumeType in System.Enum.GetValues(typeof(EVolumeType)))
			{
				string key = VOLUME_KEY + volumeType;
				if (PlayerPrefs.HasKey(key))
				{
					m_volumes[volumeType] = PlayerPrefs.GetFloat(key);
				}
			}

			m_resolutionWidth = PlayerPrefs.GetInt(RESOLUTION_WIDTH_KEY, m_resolutionWidth);
			m_resolutionHeight = PlayerPrefs.GetInt(RESOLUTION_HEIGHT_KEY, m_resolutionHeight);
			m_resolutionRefreshRate = PlayerPrefs.GetInt(RESOLUTION_REFRESH_RATE_KEY, m_resolutionRefreshRate);
			m_fullscreen = PlayerPrefs.GetInt(FULLSCREEN_KEY, m_fullscreen ? 1 : 0) != 0;
			m_vSync = PlayerPrefs.GetInt(VSYNC_KEY, m_vSync ? 1 : 0) != 0;
			m_antialiasing = PlayerPrefs.GetInt(ANTIALIASING_KEY, m_antialiasing);
			// Load ends by applying the graphics settings, so calling it changes the screen and
			// quality settings at once.
			ApplyGraphicalPreferences();
		}

		public void Save()
		{
			PlayerPrefs.SetInt(LANGUAGE_KEY, (int)Language);
			PlayerPrefs.SetInt(CONTROLS_DISPLAY_KEY, (int)ControlsDisplay);
			PlayerPrefs.SetInt(CIRCLE_CONTROL_KEY, (int)CircleControl);
			PlayerPrefs.SetInt(VIBRATIONS_KEY, Vibrations ? 1 : 0);
			PlayerPrefs.SetInt(SPECIAL_SKIN_KEY, (int)SpecialSkin);

			// Only volumes present in the dictionary are written; a type never loaded or set gets
			// no key.
			foreach (KeyValuePair<EVolumeType, float> kvp in m_volumes)
			{
				PlayerPrefs.SetFloat(VOLUME_KEY + kvp.Key, kvp.Value);
			}

			PlayerPrefs.SetInt(RESOLUTION_WIDTH_KEY, m_resolutionWidth);
			PlayerPrefs.SetInt(RESOLUTION_HEIGHT_KEY, m_resolutionHeight);
			PlayerPrefs.SetInt(RESOLUTION_REFRESH_RATE_KEY, m_resolutionRefreshRate);
			PlayerPrefs.SetInt(FULLSCREEN_KEY, m_fullscreen ? 1 : 0);
			PlayerPrefs.SetInt(VSYNC_KEY, m_vSync ? 1 : 0);
			PlayerPrefs.SetInt(ANTIALIASING_KEY, m_antialiasing);

			// Writes the preferences to disk now instead of waiting for the application to quit.
			PlayerPrefs.Save();
		}

		#endregion

		#region Volumes

		/// <summary>Volume from 0 to 1; defaultValue until the player has set one.</summary>
		public float GetVolume(EVolumeType volumeType, float defaultValue)
		{
			float volume;
			return m_volumes.TryGetValue(volumeType, out volume) ? volume : defaultValue;
		}

		public void SetVolume(EVolumeType volumeType, float value)
		{
			// Clamped to 0..1, so 1.4 is stored as 1 and -0.2 as 0.
			m_volumes[volumeType] = Mathf.Clamp01(value);
		}

		#endregion

		#region Graphics

		public int GetResolutionWidth() { return m_resolutionWidth; }
		public int GetResolutionHeight() { return m_resolutionHeight; }
		public int GetResolutionRefreshRate() { return m_resolutionRefreshRate; }
		public bool GetFullscreen() { return m_fullscreen; }

		/// <summary>
		/// Only stores the values; the screen changes when ApplyGraphicalPreferences runs, and the
		/// values are kept across restarts once Save runs.
		/// </summary>
		public void SetResolution(Resolution resolution, bool fullscreen)
		{
			m_resolutionWidth = resolution.width;
			m_resolutionHeight = resolution.height;
			m_resolutionRefreshRate = resolution.refreshRate;
			m_fullscreen = fullscreen;
		}

		public void SetVSync(bool value)
		{
			m_vSync = value;
		}

		public void SetAntialiasing(int value)
		{
			m_antialiasing = value;
		}

		/// <summary>Hands the resolution, v-sync and antialiasing settings to the engine.</summary>
		public void ApplyGraphicalPreferences()
		{
			// Until the player chooses a resolution, the screen keeps the engine's own.
			if (m_resolutionWidth > 0)
			{
				Screen.SetResolution(m_resolutionWidth, m_resolutionHeight, m_fullscreen, m_resolutionRefreshRate);
			}
			QualitySettings.vSyncCount = m_vSync ? 1 : 0;
			QualitySettings.antiAliasing = m_antialiasing;
		}

		#endregion
	}
}
