/*
 * Renders the main character's action points on a bar built from a private material copy, a
 * RealBar rectangle, a border and delimiter objects. The RealBar width jumps to each new value.
 * The material fill tweens up at TweenActionPointsSpeed on gains and snaps down on losses. A sound
 * plays during seed-driven gains and stops 0.2 seconds after the tween ends. The border width, the
 * delimiters and the material's _Width follow the maximum points. While the character prepares an
 * attack, the weapon's charge shows as a pulsing amount, and a cancelled action-point change makes
 * the bar colors blink. Every value is normalized against MaxActionPoints.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Pankapu;

namespace Pankapu.HUD
{
    public class ActionPointsDisplay : MonoBehaviour
    {
        #region Public

        #region Unity inspector
        /// <summary>
        /// Evenly spread markers; how many are shown follows the maximum points.
        /// </summary>
        public GameObject[] Delimiters;

        public RectTransform Border;
        public Image Bar;
        /// <summary>
        /// Set straight to the real value on every change, so it leads the material fill while that
        /// tweens.
        /// </summary>
        public RectTransform RealBar;

        public int CurrentActionPoints;
        /// <summary>
        /// Points currently charged by the weapon being prepared; recomputed each frame during
        /// preparation and reset to 0 when it ends.
        /// </summary>
        public int Charge;

        public Color Color1;
        public Color Color2;
        public Color Color3;
        public Color Color4;

        /// <summary>
        /// Fixed border width on each side; only the space between the two offsets scales with the
        /// maximum points.
        /// </summary>
        public float LeftOffset = 50f;
        public float RightOffset = 39f;
        public float MaxWidth = 2848f;
        /// <summary>
        /// Common denominator for the fill, charge, width and RealBar: 600 of 1200 is drawn as 0.5.
        /// </summary>
        public int MaxActionPoints = 1200;
        public int TotalActionPoints = 100;
        /// <summary>
        /// Points per second shown during a gain: +150 takes 0.5 seconds.
        /// </summary>
        public float TweenActionPointsSpeed = 300f;

        public float MinChargeMultiplier = .25f;
        /// <summary>
        /// Angular speed of the charge pulse; at 3, one pulse lasts about 1.05 seconds (π / 3).
        /// </summary>
        public float ChargeMultiplierSpeed = 3f;

        public float BlinkDuration = .5f;
        /// <summary>
        /// Number of flashes within BlinkDuration.
        /// </summary>
        public int BlinkCycles = 5;
        public Color BlinkColor = Color.white;

        public FMODUnity.StudioEventEmitter ActionPointsChangeEmitter;
        #endregion
        #endregion

        #region Private
        /// <summary>
        /// Keeps the change sound from being restarted while it is already playing.
        /// </summary>
        bool m_actionPointsChangeIsPlaying = false;
        #region Unity Events

        private void Awake()
        {
            // Per-instance copy so color and fill changes stay on this bar; OnDestroy destroys it.
            Bar.material = new Material(Bar.material);
            m_barMaterial = Bar.material;

            // Full size of RealBar at MaxActionPoints; later widths scale this x and keep this
            // height.
            m_realBarInitialSizeDelta = RealBar.sizeDelta;
        }

        private void Start()
        {
            // Initial values come from saved game data rather than from events.
            updateAllData(GameDataManager.Singleton.CurrentData.ActionPoints, GameDataManager.Singleton.CurrentData.MaxActionPoints);
        }

        private void OnDestroy()
        {
            Destroy(m_barMaterial);

            Delimiters = null;
            Border = null;
            Bar = null;
            RealBar = null;
            ActionPointsChangeEmitter = null;
            m_weaponInCharge = null;
        }

        private void OnEnable()
        {
            // Add event handlers
            EventDispatcher.Singleton.addEventHandler(EEventType.ActionPointsChange, EventDispatcher.EPriority.Display, OnActionPointsChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ActionPointsMaxValueChange, EventDispatcher.EPriority.Display, OnActionPointsMaxvalueChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, OnAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, OnAttackPreparationEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Display, OnFeatureChangeCancelledEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, OnLevelStartEventHandler);
        }
        private void OnDisable()
        {
            if(m_actionPointsChangeIsPlaying)
            {
                m_actionPointsChangeIsPlaying = false;
                // Stop a running change sound so it does not carry on while the bar is off.
                ActionPointsChangeEmitter.Stop();
            }

            // Remove event handlers
            EventDispatcher.Singleton.removeEventHandler(EEventType.ActionPointsChange, EventDispatcher.EPriority.Display, OnActionPointsChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.ActionPointsMaxValueChange, EventDispatcher.EPriority.Display, OnActionPointsMaxvalueChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, OnAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, OnAttackPreparationEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Display, OnFeatureChangeCancelledEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, OnLevelStartEventHandler);
        }

        private void Update()
        {
            // Blink
            if (m_blinkTimerEnabled)
            {
                m_blinkTimer += Time.deltaTime;

                // Check if is finished
                if (m_blinkTimer > BlinkDuration)
                {
                    // Restores the base colors exactly instead of leaving the last blended ones.
                    stopBlink();
                }
                else
                {
                    // Look for a number in [0, 1] to lerp
                    float value = Mathf.Abs(Mathf.Cos(m_blinkTimer / BlinkDuration * Mathf.PI * BlinkCycles));

                    // The value is |cos| of a phase that runs to π times BlinkCycles, so it
                    // reaches 0 (full BlinkColor) BlinkCycles times: 5 cycles over 0.5 seconds
                    // give a flash every 0.1 seconds, starting and ending on the base colors.
                    m_barMaterial.SetColor("_Color1", Color.Lerp(BlinkColor, Color1, value));
                    m_barMaterial.SetColor("_Color2", Color.Lerp(BlinkColor, Color2, value));
                    m_barMaterial.SetColor("_Color3", Color.Lerp(BlinkColor, Color3, value));
                    m_barMaterial.SetColor("_Color4", Color.Lerp(BlinkColor, Color4, value));
                }
            }

            // Charge
            if (m_weaponInCharge)
            {
                // Charge grows with preparation progress in whole points and is capped at the
                // combo's cost: a timer of 0.3 out of 0.6 with cost 40 gives 20, and any time past
                // the duration gives 40.
                Charge = Mathf.Min(Mathf.FloorToInt(m_weaponInCharge.AttackPreparationTimer / m_weaponInCharge.AttackPreparationDuration * m_weaponInCharge.CurrentCombo.ActionPointsCost), m_weaponInCharge.CurrentCombo.ActionPointsCost);
                UpdateCharge();
            }

            // Action points tween
            m_lastActionPointsChangeTimer += Time.deltaTime;
            if(m_tweenActionPointsEnabled)
            {
                m_tweenActionPointsTimer += Time.deltaTime;
                m_lastActionPointsChangeTimer = 0f;

                // Update shown value
                int value = Mathf.RoundToInt(Helper.Math.Linear(m_tweenActionPointsTimer, m_tweenActionPointsStart, m_tweenActionPointsModifier, m_tweenActionPointsDuration, true));
                // Rounded to whole points; updateActionPoints stores it as the shown value, so a
                // new tween starts from here.
                updateActionPoints(value);
                
                // Check to stop tween
                if (m_tweenActionPointsTimer > m_tweenActionPointsDuration)
                {
                    // The frame that passes the duration still applies a value above before the
                    // tween stops.
                    m_tweenActionPointsEnabled = false;
                }
            }

            // The sound ends 0.2 seconds after the last tween frame.
            if(m_lastActionPointsChangeTimer > 0.2f)
            {
                ActionPointsChangeEmitter.Stop();
                m_actionPointsChangeIsPlaying = false;
            }
        }

        #endregion Unity Events

        #region Blink

        private void startBlink()
        {
            m_blinkTimerEnabled = true;
            m_blinkTimer = 0f;
        }

        private void stopBlink()
        {
            m_blinkTimerEnabled = false;
            m_barMaterial.SetColor("_Color1", Color1);
            m_barMaterial.SetColor("_Color2", Color2);
            m_barMaterial.SetColor("_Color3", Color3);
            m_barMaterial.SetColor("_Color4", Color4);
        }

        #endregion

        #region Private Methods

        private void UpdateCharge()
        {
            // Charge is drawn on the same scale as the fill.
            m_barMaterial.SetFloat("_Charge", (float)Charge / (float)MaxActionPoints);

            if (Charge != 0)
            {
                // Charge multiplier
                m_chargeMultiplierProgress += Time.deltaTime * ChargeMultiplierSpeed;
                // The multiplier pulses between MinChargeMultiplier and 1: at 0.25, a |sin| of 0.5
                // gives 0.25 + 0.5 × 0.75 = 0.625. With Charge at 0, the pulse and its last value
                // are left as they were.
                float value = MinChargeMultiplier + Mathf.Abs(Mathf.Sin(m_chargeMultiplierProgress)) * (1f - MinChargeMultiplier);
                m_barMaterial.SetFloat("_ChargeMultiplier", value);
            }
        }
        #endregion

        #region State changes
        private void tweenActionPoints(int targetActionPoints)
        {
            // Tween 
            m_tweenActionPointsEnabled = targetActionPoints != m_currentActionPoints;
            // The tween starts from the shown value, not the real one, so a gain that arrives
            // mid-tween continues smoothly; equal values leave the tween disabled.
            m_tweenActionPointsStart = m_currentActionPoints;
            m_tweenActionPointsModifier = targetActionPoints - m_tweenActionPointsStart;
            // Duration is distance over speed: 600 to 900 at 300 takes 1 second.
            m_tweenActionPointsDuration = Mathf.Abs((float)m_tweenActionPointsModifier / TweenActionPointsSpeed);
            m_tweenActionPointsTimer = 0f;
        }

        private void updateAllData(int currentActionPoints, int totalActionPoints)
        {
            // Sets everything at once, with no tween, for start-up and level start.
            updateRealBar(currentActionPoints);
            updateActionPoints(currentActionPoints);
            updateTotalActionPoints(totalActionPoints);
        }

        private void updateRealBar(int currentActionPoints)
        {
            float widthNormalized = (float)currentActionPoints / (float)MaxActionPoints;
            // Only the width scales; the height stays at its initial value.
            RealBar.sizeDelta = new Vector2(widthNormalized * m_realBarInitialSizeDelta.x, m_realBarInitialSizeDelta.y);
        }

        private void updateActionPoints(int currentActionPoints)
        {
            m_currentActionPoints = currentActionPoints;
            // Also records the shown value that tweens start from.
            m_barMaterial.SetFloat("_Fill", (float)currentActionPoints / (float)MaxActionPoints);
        }

        private void updateTotalActionPoints(int totalActionPoints)
        {
            float widthNormalized = (float)totalActionPoints / (float)MaxActionPoints;

            m_barMaterial.SetFloat("_Width", widthNormalized);

            // Resize border
            Vector2 size = Border.sizeDelta;
            // The border keeps both fixed offsets and scales the middle: with the defaults, 600 of
            // 1200 gives 89 + 0.5 × 2759 = 1468.5.
            size.x = LeftOffset + RightOffset + widthNormalized * (MaxWidth - (LeftOffset + RightOffset));
            Border.sizeDelta = size;

            // Delimiters management
            int activeNumber = Mathf.FloorToInt(widthNormalized * Delimiters.Length) - 1;
            // Shows floor(width × count) − 1 delimiters, counting from the first: 10 delimiters at
            // 0.5 show 4, and even at full width the last stays hidden.
            for (int i = 0; i < Delimiters.Length; i++)
            {
                Delimiters[i].SetActive(i < activeNumber);
            }
        }

        #endregion

        #region Event handlers

        private void OnActionPointsChangeEventHandler(PankapuEventArgs args)
        {
            ActionPointsChangeEvent actionPointsEvent = args.Event as ActionPointsChangeEvent;

            // Check main character
            if (actionPointsEvent.Target.Equals(GameManager.Singleton.MainCharacter))
            {
                switch (args.Priority)
                {
                    // RealBar takes the new value at once. A positive change tweens the fill
                    // toward the real value, as does any change during a running tween that still
                    // leaves the real value above the shown one. Anything else cancels the tween
                    // and snaps the fill down.
                    case EventDispatcher.EPriority.Display:

                        // Update values
                        updateRealBar(GameManager.Singleton.MainCharacter.CurrentActionPoints);

                        // Gain action points
                        if (actionPointsEvent.Modifier > 0f || m_tweenActionPointsEnabled && GameManager.Singleton.MainCharacter.CurrentActionPoints > m_currentActionPoints)
                        {
                            // The sound starts only for gains from SadhilSeed, and only when it is
                            // not already playing.
                            if (!m_actionPointsChangeIsPlaying && actionPointsEvent.Reason == EFeatureChangeReason.SadhilSeed)
                            {
                                ActionPointsChangeEmitter.Play();
                                m_actionPointsChangeIsPlaying = true;
                            }
                            tweenActionPoints(GameManager.Singleton.MainCharacter.CurrentActionPoints);
                        }
                        // Loose
                        else
                        {
                            // Cancel any gain in progress so it cannot overwrite the snapped
                            // value.
                            m_tweenActionPointsEnabled = false;
                            updateActionPoints(GameManager.Singleton.MainCharacter.CurrentActionPoints);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        private void OnActionPointsMaxvalueChangeEventHandler(PankapuEventArgs args)
        {
            ActionPointsMaxValueChangeEvent actionPointsMaxValueEvent = args.Event as ActionPointsMaxValueChangeEvent;

            // Check main character
            if (actionPointsMaxValueEvent.Target.Equals(GameManager.Singleton.MainCharacter))
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Display:

                        // Reads the character's new total rather than the event, then resizes the
                        // border, width and delimiters.
                        updateTotalActionPoints(GameManager.Singleton.MainCharacter.TotalActionPoints);

                        break;

                    default:
                        break;
                }
            }
        }

        private void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent attackStartEvent = args.Event as AttackPreparationStartEvent;
            if (attackStartEvent.Weapon.Owner.Equals(GameManager.Singleton.MainCharacter))
            {
                // Only the main character's weapon is tracked; Update reads its preparation timer
                // each frame.
                m_weaponInCharge = attackStartEvent.Weapon;
            }
        }

        private void OnAttackPreparationEndEventHandler(PankapuEventArgs args)
        {
            AttackPreparationEndEvent attackEndEvent = args.Event as AttackPreparationEndEvent;
            if (attackEndEvent.Weapon.Owner.Equals(GameManager.Singleton.MainCharacter))
            {
                m_weaponInCharge = null;
                Charge = 0;
                // Writes _Charge 0 once; the multiplier is not touched.
                UpdateCharge();
            }
        }

        private void OnFeatureChangeCancelledEventHandler(PankapuEventArgs args)
        {
            FeatureChangeCancelledEvent cancelledEvent = args.Event as FeatureChangeCancelledEvent;
            if (GameManager.Singleton.MainCharacter.Equals(cancelledEvent.Target) && cancelledEvent.Feature == EFeatureType.ActionPoints)
            {
                // A refused action-point change for the main character makes the bar flash.
                startBlink();
            }
        }

        private void OnLevelStartEventHandler(PankapuEventArgs args)
        {
            // Resets the bar from saved data as Start does, without a tween.
            updateAllData(GameDataManager.Singleton.CurrentData.ActionPoints, GameDataManager.Singleton.CurrentData.MaxActionPoints);
        }
        #endregion

        #endregion

        #region Private storage

        private Material m_barMaterial;
        private float m_chargeMultiplierProgress;

        private bool m_blinkTimerEnabled;
        private float m_blinkTimer;

        private AbstractWeapon m_weaponInCharge;

        private Vector2 m_realBarInitialSizeDelta;

        private bool m_tweenActionPointsEnabled;
        private float m_tweenActionPointsTimer;
        /// <summary>
        /// Points currently drawn by the fill; lags behind the real value during a gain tween.
        /// </summary>
        private int m_currentActionPoints = 0;
        private int m_tweenActionPointsStart;
        private int m_tweenActionPointsModifier;
        private float m_tweenActionPointsDuration;

        private float m_lastActionPointsChangeTimer;
        #endregion
    }
}
