/*
 * Shows the nebula slots of the main character's current aegis and highlights the equipped one,
 * inside a CanvasGroup. The group fades in, stays for StayVisibleTimer seconds, then fades out.
 * UpdateDisplay calls Show, which starts the fade in from the current alpha. Run then advances
 * three chained timers: fade in, stay, fade out. Each fade's duration is the remaining alpha
 * distance divided by its speed, so a partly visible group fades in faster. The display refreshes
 * on aegis change, and on slot equip or nebula change unless m_autoUpdate is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Pankapu.Helper;
using PMath = Pankapu.Helper.Math;

namespace Pankapu
{
    /// <summary>
    /// Display nebula sphere.
    /// </summary>
    public class NebulaContainer : GameElement
    {
        // ==============================================
        #region Fields
        // ==============================================
        public CanvasGroup Group;
        public Image Background;
        public Image EquipedNebula;
        public Image[] Slots;

        /// <summary>
        /// Set only in Start, to true when no nebulas have been caught. While it is true, equip and
        /// nebula-change events skip the refresh.
        /// </summary>
        private bool m_autoUpdate = false;

        /// <summary>
        /// Seconds the group stays at full alpha before fading out.
        /// </summary>
        public float StayVisibleTimer = 5.0f;

        private bool m_timerEnabled = false;
        private float m_timer = 0.0f;

        /// <summary>
        /// Alpha units per second; with 2, a fade from 0 to 1 takes 0.5 s.
        /// </summary>
        public float FadeInSpeed = 2.0f;
        private bool m_fadeInTimerEnabled = false;
        private float m_fadeInTimer = 0.0f;
        private float m_fadeInStartValue = 0.0f;
        /// <summary>
        /// Target minus start alpha, used as the change passed to PMath.Linear.
        /// </summary>
        private float m_fadeInModifierValue = 0.0f;
        private float m_fadeInTimerDuration = 0.0f;
        
        public float FadeOutSpeed = 2.0f;
        private bool m_fadeOutTimerEnabled = false;
        private float m_fadeOutTimer = 0.0f;
        private float m_fadeOutStartValue = 0.0f;
        private float m_fadeOutModifierValue = 0.0f;
        private float m_fadeOutTimerDuration = 0.0f;
        // -----------------------------------------

        #endregion Fields
        // ==============================================
        #region MonoBehaviour functions
        // ==============================================
        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Registered on every enable and removed on every disable.
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Display, OnAegisChangeApplyEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.NebulaEquipSlot, EventDispatcher.EPriority.Display, OnNebulaEquipSlotEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Display, OnNebulaChangeEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Display, OnAegisChangeApplyEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaEquipSlot, EventDispatcher.EPriority.Display, OnNebulaEquipSlotEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Display, OnNebulaChangeEventHandler);
        }

        protected override void Start()
        {
            base.Start();

            UpdateDisplay();
            // Computed after the first UpdateDisplay, so that first refresh always runs.
            m_autoUpdate = GameDataManager.Singleton.CurrentData.CaughtNebulas.Count == 0;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Group = null;
            Background = null;
            EquipedNebula = null;
            Slots = null;
        }

        public override void Run()
        {
            base.Run();

            if(m_timerEnabled)
            {
                m_timer += Time.deltaTime;
                if(m_timer > StayVisibleTimer)
                {
                    // The stay period is over: any fade in is cancelled and the fade out starts
                    // from the current alpha.
                    m_timerEnabled = false;

                    m_fadeInTimerEnabled = false;

                    m_fadeOutTimer = 0.0f;
                    m_fadeOutStartValue = Group.alpha;
                    m_fadeOutModifierValue = 0.0f - m_fadeOutStartValue;
                    // Example: alpha 1 with speed 2 gives 0.5 s. Alpha 0 gives a duration of 0, so
                    // the fade out is not enabled.
                    m_fadeOutTimerDuration = Mathf.Abs(m_fadeOutModifierValue) / FadeOutSpeed;
                    m_fadeOutTimerEnabled = m_fadeOutTimerDuration > 0.0f;
                }
            }

            if(m_fadeInTimerEnabled)
            {
                m_fadeInTimer += Time.deltaTime;

                // Example: start 0.4 with speed 2 gives a change of 0.6 and a duration of 0.3 s.
                Group.alpha = PMath.Linear(m_fadeInTimer, m_fadeInStartValue, m_fadeInModifierValue, m_fadeInTimerDuration);
                if(m_fadeInTimer > m_fadeInTimerDuration)
                {
                    // The end of the fade in starts the stay timer, which then leads to the fade
                    // out.
                    m_timerEnabled = true;
                    m_timer = 0.0f;

                    m_fadeInTimerEnabled = false;
                }
            }

            if(m_fadeOutTimerEnabled)
            {
                m_fadeOutTimer += Time.deltaTime;

                Group.alpha = PMath.Linear(m_fadeOutTimer, m_fadeOutStartValue, m_fadeOutModifierValue, m_fadeOutTimerDuration);

                if(m_fadeOutTimer > m_fadeOutTimerDuration)
                {
                    m_fadeOutTimerEnabled = false;
                }
            }
        }

        public void Show()
        {
            m_fadeInTimer = 0.0f;
            m_fadeInStartValue = Group.alpha;
            m_fadeInModifierValue = 1.0f - m_fadeInStartValue;
            m_fadeInTimerDuration = Mathf.Abs(m_fadeInModifierValue) / FadeInSpeed;
            // At alpha 1 the duration is 0, so the fade in is skipped and the stay timer below
            // starts at once.
            m_fadeInTimerEnabled = m_fadeInTimerDuration > 0.0f;

            m_timerEnabled = !m_fadeInTimerEnabled;
            m_timer = 0.0f;

            // Cancels any fade out in progress, so a new Show always brings the group back up.
            m_fadeOutTimerEnabled = false;
        }

        public void UpdateDisplay()
        {
            Show();

            // Background and highlight are hidden first and come back only if a slot holds a
            // nebula.
            Background.enabled = false;
            EquipedNebula.gameObject.SetActive(false);

            IAegisActor actor = GameManager.Singleton.MainCharacter as IAegisActor;
            // If the main character is not an aegis actor, the method returns with them hidden,
            // while the fade started by Show keeps running.
            if (actor == null)
                return;

            GameDataManager.GameData gameData = GameDataManager.Singleton.CurrentData;
            // Falls back to the saved selected aegis when the character's current aegis is None.
            EAegisType currentAegisType = actor.CurrentAegisType != EAegisType.None ? actor.CurrentAegisType : gameData.SelectedAegis;

            int equipedNebulaID = gameData.GetEquipedNebula(currentAegisType);
            for(int i = 0; i < Slots.Length; ++i)
            {
                NebulaData nebulaData = NebulaData.GetById(gameData.GetNebulaAtSlot(currentAegisType, i));
                // A slot with no nebula found has its image disabled.
                if (nebulaData)
                {
                    Background.enabled = true;

                    Image slot = Slots[i];
                    slot.enabled = true;
                    slot.sprite = nebulaData.BookMenuVisual;

                    if (equipedNebulaID == nebulaData.ID)
                    {
                        EquipedNebula.gameObject.SetActive(true);
                        // Moves the highlight onto the equipped slot's position.
                        EquipedNebula.transform.position = Slots[i].transform.position;
                        EquipedNebula.sprite = nebulaData.HUD_SelectedVisual;
                        slot.color = Color.white;
                    }
                    else
                    {
                        // Nebulas that are not equipped are drawn at 30% opacity.
                        slot.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
                    }
                }
                else
                {
                    Slots[i].enabled = false;
                }
            }
        }
        // -----------------------------------------

        #endregion MonoBehaviour functions
        // ==============================================
        #region Event handling
        // ==============================================
        private void OnAegisChangeApplyEventHandler(PankapuEventArgs args)
        {
            UpdateDisplay();
        }

        private void OnNebulaEquipSlotEventHandler(PankapuEventArgs args)
        {
            if (m_autoUpdate)
                return;
            UpdateDisplay();
        }

        private void OnNebulaChangeEventHandler(PankapuEventArgs args)
        {
            if (m_autoUpdate)
                return;
            UpdateDisplay();
        }
        // -----------------------------------------

        #endregion // Event handling
    }
}
