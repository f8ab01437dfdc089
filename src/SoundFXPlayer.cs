/*
 * Holds the sound-effects volume. On Awake it fetches an FMOD VCA and applies the stored sound
 * volume; while enabled, it listens for VolumeChange events of the sound type and updates the VCA.
 * The Singleton getter finds an instance in the scene lazily, and nothing here keeps that instance
 * across scene loads or removes duplicates.
 */
using UnityEngine;

namespace Pankapu
{
    public class SoundFXPlayer : MonoBehaviour
    {
        protected static SoundFXPlayer s_singleton;
        private FMOD.Studio.VCA m_vca;

        private float m_volume = 1.0f;

        //--------------------------------------------------------------------
        // SINGLETON

        public static SoundFXPlayer Singleton
        {
            get
            {
                if (s_singleton == null)
                {
                    s_singleton = FindObjectOfType<SoundFXPlayer>();
                }

                return s_singleton;
            }
        }

        //--------------------------------------------------------------------
        // VOLUME

        /// <summary>
        /// Volume of sound effects
        /// </summary>
        public float Volume
        {
            get
            {
                return m_volume;
            }

            private set
            {
                // Clamps to 0 through 1 before storing, so 1.5 becomes 1.
                m_volume = Mathf.Max(0.0f, Mathf.Min(value, 1.0f));

                // Unlike MusicPlayer's setter, this has no check on m_vca; it relies on Awake
                // fetching the VCA just before the first Volume assignment.
                m_vca.setVolume(Volume);
            }
        }

        //--------------------------------------------------------------------
        // MONOBEHAVIOUR

        private void Awake()
        {
            m_vca = FMODUnity.RuntimeManager.GetVCA("{9041dcd9-b167-4168-b927-f7f8c3258067}");

            // Runs in Awake, so the stored volume is on the bus before other objects' Start
            // methods run.
            Volume = PlayerPreferences.Singleton.GetVolume(PlayerPreferences.EVolumeType.Sound, 1f);
        }

        private void OnEnable()
        {
            EventDispatcher.Singleton.addEventHandler(EEventType.VolumeChange, EventDispatcher.EPriority.Condition, OnVolumeChangeEventHandler);
        }

        private void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.VolumeChange, EventDispatcher.EPriority.Condition, OnVolumeChangeEventHandler);
        }

        private void OnVolumeChangeEventHandler(PankapuEventArgs args)
        {
            VolumeChangeEvent volumeChange = args.Event as VolumeChangeEvent;

            // Only the sound type is applied here; music volume changes go to MusicPlayer.
            if (volumeChange.VolumeType == PlayerPreferences.EVolumeType.Sound)
            {
                Volume = volumeChange.Value;
            }
        }
    }
}
