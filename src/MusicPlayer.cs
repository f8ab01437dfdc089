/*
 * Keeps one music emitter alive across scene loads and switches the playing FMOD event on request.
 * The instance the Singleton getter resolves survives and, when it sits at the scene root, is kept
 * with DontDestroyOnLoad. Any other instance forwards its own Event and Params to that singleton
 * and destroys itself. Start plays the configured event, fetches a VCA and applies the stored
 * music volume. Afterwards, VolumeChange and SetMusic events from EventDispatcher adjust the
 * volume or change the track through Play(string, bool).
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
    /// <summary>
    /// Persistent music player, attach to a game object, plays one music event at a time with fading
    /// </summary>
    public class MusicPlayer : StudioEventEmitter
    {
        /// <summary>
        /// Fetched in Start; the Volume setter only touches it when it is not null.
        /// </summary>
        private FMOD.Studio.VCA m_vca;

        /// <summary>
        /// Always kept between 0 and 1 by the Volume setter.
        /// </summary>
        private float m_volume = 1.0f;

        /// <summary>
        /// Cached by the Singleton getter; Awake compares against it to decide which instance
        /// survives.
        /// </summary>
        private static MusicPlayer s_singleton;

        //--------------------------------------------------------------------
        // SINGLETON

        public static MusicPlayer Singleton
        {
            get
            {
                if (s_singleton == null)
                {
                    // Lazy lookup: the scene is searched only while the cache is empty. After the
                    // cached object is destroyed, Unity's overloaded null check makes the getter
                    // search again.
                    s_singleton = FindObjectOfType<MusicPlayer>();
                }

                return s_singleton;
            }
        }

        //--------------------------------------------------------------------
        // VOLUME

        /// <summary>
        /// Volume of music
        /// </summary>
        public float Volume
        {
            get
            {
                return m_volume;
            }

            private set
            {
                // Clamps before storing, so 1.4 becomes 1 and -0.2 becomes 0.
                m_volume = Mathf.Max(0.0f, Mathf.Min(value, 1.0f));

                // Before Start has fetched the VCA, only the stored value changes; Start later
                // sets Volume again, which pushes it to the bus.
                if (m_vca != null)
                {
                    m_vca.setVolume(Volume);
                }
            }
        }

        //--------------------------------------------------------------------
        // MONOBEHAVIOUR

        /// <summary>
        /// Initialisation
        /// </summary>
        private void Awake()
        {
            // A duplicate hands its event and parameters to the surviving player, then removes its
            // whole GameObject. If the event is the same one already playing, the track keeps
            // playing and only the parameters are updated.
            if (this != Singleton)
            {
                // An empty Event means the duplicate carries no music request, so nothing is
                // forwarded before it is destroyed.
                if (Event != string.Empty && s_singleton != null)
                {
                    s_singleton.Params = Params;
                    s_singleton.Play(Event, true);
                }

                Destroy(gameObject);
            }
            else if (transform.parent == null)
            {
                // Unity only applies DontDestroyOnLoad to root objects, hence the parent check: a
                // player nested under a parent is not marked here.
                DontDestroyOnLoad(gameObject);
            }
        }

        protected override void Start()
        {
            // base.Start runs first so the emitter's own setup is done before Play.
            base.Start();
            Play();

            // The VCA is looked up by its fixed ID string; Volume is set after this line so the
            // stored preference reaches the bus.
            m_vca = RuntimeManager.GetVCA("{5f687fcc-efba-4324-9753-9c8892dcfc74}");

            // Reads the music volume from player preferences and, through the clamping setter,
            // applies it to the VCA.
            Volume = PlayerPreferences.Singleton.GetVolume(PlayerPreferences.EVolumeType.Music, 1f);
        }

        private void OnEnable()
        {
            // Registered on enable and removed on disable with the same type, priority and method,
            // so a disabled player stops reacting to dispatched events.
            EventDispatcher.Singleton.addEventHandler(EEventType.VolumeChange, EventDispatcher.EPriority.Condition, OnVolumeChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.SetMusic, EventDispatcher.EPriority.Indicator, OnSetMusicEventHandler);
        }

        private void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.VolumeChange, EventDispatcher.EPriority.Condition, OnVolumeChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.SetMusic, EventDispatcher.EPriority.Indicator, OnSetMusicEventHandler);
        }

        private void OnVolumeChangeEventHandler(PankapuEventArgs args)
        {
            VolumeChangeEvent volumeChange = args.Event as VolumeChangeEvent;

            // Other volume types are ignored here; SoundFXPlayer handles the sound type.
            if (volumeChange.VolumeType == PlayerPreferences.EVolumeType.Music)
            {
                Volume = volumeChange.Value;
            }
        }

        public void Stop(bool allowFadeOut)
        {
            // AllowFadeout is set first so that base.Stop sees the value the caller chose.
            AllowFadeout = allowFadeOut;
            base.Stop();
        }

        //////////////////////////////////////////////////////////////////////////
        // METHODS

        /// <summary>
        /// Play a specific sound
        /// </summary>
        /// <param name="fmodEvent"></param>
        /// <param name="allowFadeOutOnPreviousMusic"></param>
        public void Play(string fmodEvent, bool allowFadeOutOnPreviousMusic)
        {
            // A different event stops the current one, replaces Event, calls Lookup and starts the
            // new event. The same event keeps playing, and only its parameters are pushed again.
            if (Event != fmodEvent)
            {
                Stop(allowFadeOutOnPreviousMusic);
                Event = fmodEvent;

                Lookup();
                Play();
            }
            else
            {
                // Pushes every entry of Params to the running event. This is how Params forwarded
                // by a duplicate in Awake reach a track that is already playing.
                for (int paramIndex = 0; paramIndex < Params.Length; ++paramIndex)
                {
                    ParamRef param = Params[paramIndex];

                    base.SetParameter(param.Name, param.Value);
                }
            }
        }

        //--------------------------------------------------------------------
        // EVENT HANDLERS

        private void OnSetMusicEventHandler(PankapuEventArgs args)
        {
            EventDispatcher.EPriority priority = args.Priority;
            // Only Indicator-priority dispatches change the music, matching the priority this
            // handler was registered with in OnEnable.
            if (priority == EventDispatcher.EPriority.Indicator)
            {
                SetMusicEvent setMusicEvent = args.Event as SetMusicEvent;

                Play(setMusicEvent.FmodEvent, setMusicEvent.AllowFadeOutOnPreviousMusic);
            }
        }
    }
}
