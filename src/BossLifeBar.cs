/*
 * Drives a boss life bar through two shader properties on a private copy of the bar's material.
 * _Fill shows the boss's current life progress, and _Reduction shows recent damage that drains
 * away over time. Handlers registered with the dispatcher while enabled react only to events aimed
 * at the boss or one of the additional actors. Damage adds to a pending reduction amount and
 * starts or lengthens a timer, and Update then shrinks the shown reduction until the timer runs
 * out. Start must have run before any handler fires, because the handlers use the cast boss and
 * the copied material.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Pankapu;

namespace Pankapu
{
    public class BossLifeBar : MonoBehaviour
    {
        #region Public
        #region Unity inspector

        /// <summary>
        /// Must implement IBoss; otherwise the as-cast in Start leaves the cast reference null, and
        /// the fill and damage code dereference it.
        /// </summary>
        public Actor            Boss;
        public Actor[]          AdditionalActors;
        public RawImage         Bar;
        
        /// <summary>
        /// Normalized bar amount drained per second: a pending reduction of 0.25 at 0.1 takes 2.5
        /// seconds.
        /// </summary>
        public float            ReduceSpeed = 0.1f;

        #endregion
        #endregion

        #region Private
        #region Unity events

        private void Start()
        {
            m_castedBoss = Boss as IBoss;

            // Copy the material so the shader values written below change only this bar and not
            // every user of the shared asset; OnDestroy destroys this copy.
            Bar.material = new Material(Bar.material);
            m_barMaterial = Bar.material;

            updateFill();
        }

        private void OnEnable()
        {
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, onSpawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, onLifePointsChangeEventHandler);
        }
        
        private void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, onSpawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, onLifePointsChangeEventHandler);
        }
        
        private void Update()
        {
            // Reduce multipliers update
            if (m_reduceAmountTimerEnabled)
            {
                // Update tween time
                m_reduceAmountTimer += Time.deltaTime;
                
                updateReduce();
                
                // Check end
                if (m_reduceAmountTimer > m_reduceAmountDuration)
                {
                    m_reduceAmountTimerEnabled = false;
                    // Clearing the pending amount makes the next hit start a fresh drain instead
                    // of adding to one that has already expired.
                    m_reduceAmountStartValue = 0f;
                }
            }
        }

        private void OnDestroy()
        {
            Destroy(m_barMaterial);
        }

        #endregion

        #region State changes

        private void updateReduce()
        {
            // Linear is given a start of 1 and a change of -1, so the factor falls from 1 toward 0
            // as the timer runs through the duration.
            float progress = Helper.Math.Linear(m_reduceAmountTimer, 1f, -1f, m_reduceAmountDuration, true);

            m_barMaterial.SetFloat("_Reduction", m_reduceAmountStartValue * progress);
        }

        private void updateFill()
        {
            float amount = Mathf.Max(0f, m_castedBoss.LifeBarProgress);

            m_barMaterial.SetFloat("_Fill", amount);
        }

        #endregion

        #region Event handlers

        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            // Only the boss and the actors listed in AdditionalActors affect the bar, and all of
            // their damage is normalized against the boss's MaxLifePoints.
            LifePointsChangeEvent lifePointsEvent = args.Event as LifePointsChangeEvent;
            
            // Check boss or additional actor
            if (Boss.Equals(lifePointsEvent.Target) || Array.IndexOf(AdditionalActors, lifePointsEvent.Target) != -1f)
            {
                // Receiving damage
                if (lifePointsEvent.Modifier < 0f)
                {
                    // Normalize damage
                    float normalizedDamage = lifePointsEvent.Modifier / m_castedBoss.MaxLifePoints;
                    
                    // Big boss tackling
                    if (m_castedBoss.LifeBarProgress < 0f)
                    {
                        // When the hit takes life progress below zero, the overshoot is added back
                        // so only the part down to zero is shown: a -0.1 hit that leaves progress
                        // at -0.04 counts as -0.06.
                        normalizedDamage -= m_castedBoss.LifeBarProgress;
                    }
                    
                    // Damage is negative, so subtracting it grows the pending reduction.
                    m_reduceAmountStartValue -= normalizedDamage;
                    
                    // Timer
                    if (!m_reduceAmountTimerEnabled)
                    {
                        m_reduceAmountTimerEnabled = true;
                        m_reduceAmountTimer = 0f;
                        // A fresh drain lasts the pending amount over ReduceSpeed, e.g. 0.1 / 0.1
                        // = 1 second.
                        m_reduceAmountDuration = m_reduceAmountStartValue / ReduceSpeed;
                    }
                    else
                    {
                        // While a drain runs, each further hit lengthens it by its own share, e.g.
                        // another 0.05 at speed 0.1 adds 0.5 seconds, and the timer keeps counting
                        // from where it was.
                        m_reduceAmountDuration -= normalizedDamage / ReduceSpeed;
                    }
                    
                    // Show the larger reduction at once rather than waiting for the next Update.
                    updateReduce();
                }
                
                // Heals also reach here, and they only refresh the fill.
                updateFill();
            }
        }

        private void onSpawnStartEventHandler(PankapuEventArgs args)
        {
            SpawnStartEvent spawnStartEvent = args.Event as SpawnStartEvent;
            
            // Check boss or additional actor
            if (Boss.Equals(spawnStartEvent.Target) || Array.IndexOf(AdditionalActors, spawnStartEvent.Target) != -1f)
            {
                updateFill();
            }
        }
        #endregion
        #endregion

        #region Private storage
        private IBoss           m_castedBoss;

        private float           m_reduceAmountStartValue;
        private bool            m_reduceAmountTimerEnabled;
        private float           m_reduceAmountTimer;
        private float           m_reduceAmountDuration;

        private Material        m_barMaterial;
        #endregion
    }
}
