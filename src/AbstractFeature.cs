/*
 * Holds one bounded integer stat for one or more game elements and changes it only through events
 * on EventDispatcher.Singleton. Initialize sets the bounds and starting value, then registers one
 * handler for the change event at two priorities. The Validator pass computes the prospective
 * value and may cancel the event. The Indicator pass applies the operation and records old and new
 * values on the event. Optional min and max change events move the bounds, every handler ignores
 * events whose target is not in Owners, and Uninitialize removes the handlers Initialize added.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pankapu
{
    public abstract class AbstractFeature
    {
        //== Public properties ==//
        public List<IGameElement> Owners { get; private set; }
        /// <summary>
        /// Undefined means no bound-change handler is registered; a subclass overrides these with a
        /// real event type to opt in.
        /// </summary>
        public virtual EEventType MinValueChangeEvent { get { return EEventType.Undefined; } }
        public virtual EEventType MaxValueChangeEvent { get { return EEventType.Undefined; } }

        public abstract EFeatureType FeatureType { get; }
        public abstract EEventType ChangeEvent { get; }

        public bool ValueModificationEnabled { get; set; }


        // The increment unit of this feature. Immobilization effect might lower speed but 
        // speed will be rounded down to a multiple of it. So movement does'nt look
        // glitchy.
        public int Unit { get; set; }

        // The current value.
        public int Value
        {
            get { return m_value; }
            private set
            {
                // Clamps into [MinValue, MaxValue] using the bounds current at the time of the
                // write: with bounds 0 and 10, assigning 15 stores 10 and assigning -3 stores 0.
                m_value = Mathf.Min(MaxValue, Mathf.Max(MinValue, value));
            }
        }


        // Will the feature cancel setting when attempting to 
        // set a value lower than MinValue.
        public bool LowerThanMinValueCancelEvent { get; protected set; }

        // The minimum allowed value.
        public int MinValue { get; protected set; }

        public bool MinValueModificationEnabled { get; set; }


        // Will the feature cancel setting when attempting to 
        // set a value higher than MaxValue.
        public bool HigherThanMaxValueCancelEvent { get; protected set; }

        // The maximum allowed value.
        public int MaxValue { get; protected set; }

        public bool MaxValueModificationEnabled { get; set; }


        //== Private members ==//
        int m_value;

        /// <summary>
        /// Running base with only Add, Set and AddPercentRelativeToMaxValue applied; percentage
        /// bonuses are recomputed from it so they do not compound, and unlike Value it is not
        /// clamped.
        /// </summary>
        int m_valueWithouthAddPercent;
        /// <summary>
        /// Sum in percent of every AddPercent modifier applied so far; it persists across events.
        /// </summary>
        float m_addPercent;

        /// <summary>
        /// Created on first need and reused for every later cancellation dispatch.
        /// </summary>
        FeatureChangeCancelledEvent m_cancelledEvent;
        /// <summary>
        /// Lets repeated Initialize or Uninitialize calls do nothing instead of adding or removing
        /// handlers twice.
        /// </summary>
        bool m_initialized;


        //== Public core methods ==//
        public AbstractFeature(IGameElement owner)
        {
            // The constructor's owner is the only entry at first; incoming events are matched
            // against this list.
            Owners = new List<IGameElement>();
            m_initialized = false;

            Owners.Add(owner);

            ValueModificationEnabled = true;

            MinValueModificationEnabled = true;
            MaxValueModificationEnabled = true;

            Unit = 1;

            LowerThanMinValueCancelEvent = false;
            HigherThanMaxValueCancelEvent = false;
        }


        //== Public methods ==//
        public virtual void Initialize(int baseValue, int minValue = int.MinValue, int maxValue = int.MaxValue)
        {
            if (!m_initialized)
            {
                m_initialized = true;

                // Bounds are assigned before Value so the starting value is clamped to the new
                // range; the default int.MinValue and int.MaxValue leave it effectively unbounded.
                MinValue = minValue;
                MaxValue = maxValue;
                // The chained assignment yields baseValue itself, not the clamped Value, so the
                // base starts unclamped.
                m_valueWithouthAddPercent = Value = baseValue;

                // The same method is registered twice and branches on args.Priority to tell
                // validation from application.
                EventDispatcher.Singleton.addEventHandler(ChangeEvent, EventDispatcher.EPriority.Indicator, OnFeatureChangeEventHandler);
                EventDispatcher.Singleton.addEventHandler(ChangeEvent, EventDispatcher.EPriority.Validator, OnFeatureChangeEventHandler);

                if (MinValueChangeEvent != EEventType.Undefined)
                {
                    EventDispatcher.Singleton.addEventHandler(MinValueChangeEvent, EventDispatcher.EPriority.Indicator, OnFeatureMinValueChangeEvent);
                }
                if (MaxValueChangeEvent != EEventType.Undefined)
                {
                    EventDispatcher.Singleton.addEventHandler(MaxValueChangeEvent, EventDispatcher.EPriority.Indicator, OnFeatureMaxValueChangeEvent);
                }
            }
        }

        public virtual void Uninitialize()
        {
            if (m_initialized)
            {
                EventDispatcher.Singleton.removeEventHandler(ChangeEvent, EventDispatcher.EPriority.Indicator, OnFeatureChangeEventHandler);
                EventDispatcher.Singleton.removeEventHandler(ChangeEvent, EventDispatcher.EPriority.Validator, OnFeatureChangeEventHandler);

                if (MinValueChangeEvent != EEventType.Undefined)
                {
                    EventDispatcher.Singleton.removeEventHandler(MinValueChangeEvent, EventDispatcher.EPriority.Indicator, OnFeatureMinValueChangeEvent);
                }
                if (MaxValueChangeEvent != EEventType.Undefined)
                {
                    EventDispatcher.Singleton.removeEventHandler(MaxValueChangeEvent, EventDispatcher.EPriority.Indicator, OnFeatureMaxValueChangeEvent);
                }

                m_initialized = false;
            }
        }


        //== Private methods ==//
        void OnFeatureChangeEventHandler(PankapuEventArgs args)
        {
            AbstractFeatureChangeEvent eve = args.Event as AbstractFeatureChangeEvent;

            // Every instance listens on the shared dispatcher, so this filter keeps each feature
            // to events aimed at its own owners.
            if (Owners.Contains(eve.Target))
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // Disabled modification is bypassed for Respawn, and a dead Actor target
                        // cancels any non-Respawn change; evaluation continues afterwards but can
                        // only add further cancellations.
                        if (ValueModificationEnabled || eve.Reason == EFeatureChangeReason.Respawn)
                        {
                            Actor actor = eve.Target as Actor;
                            if (actor != null && actor.IsDead && eve.Reason != EFeatureChangeReason.Respawn)
                            {
                                eve.IsCancelled = true;
                            }

                            int targetValue;
                            switch (eve.Operation)
                            {
                                case EOperationType.Add:
                                    int modifierottomed = RoundToUnit(eve.Modifier);
                                    targetValue = Value + modifierottomed;
                                    break;
                                case EOperationType.Set:
                                    int modifie = RoundToUnit(eve.Modifier);
                                    targetValue = modifie;
                                    break;
                                case EOperationType.AddPercent:
                                    // m_addPercent is raised and then restored so the prospective
                                    // value is measured without changing state: with base 100, an
                                    // existing bonus of 20 and modifier 10, the target is
                                    // round(100 * 1.3) = 130.
                                    m_addPercent += eve.Modifier;
                                    targetValue = Mathf.RoundToInt(m_valueWithouthAddPercent * (1f + m_addPercent / 100));
                                    m_addPercent -= eve.Modifier;
                                    break;
                                case EOperationType.AddPercentRelativeToMaxValue:
                                    // A percent of the current MaxValue, floored to Unit: modifier
                                    // 10 with MaxValue 50 adds 5.
                                    int t = RoundToUnit(eve.Modifier / 100f * MaxValue);
                                    targetValue = Value + t;
                                    break;
                                default:
                                    // Unknown operations throw here; the Indicator switch has no
                                    // default, so there they leave Value unchanged.
                                    throw new NotImplementedException();
                            }

                            // Out-of-range targets are otherwise accepted and clamped by the Value
                            // setter; only these flags turn them into cancellations, and only the
                            // below-minimum case also dispatches a FeatureChangeCancelledEvent.
                            if (targetValue > MaxValue && HigherThanMaxValueCancelEvent)
                            {
                                eve.IsCancelled = true;
                            }
                            else if (targetValue < MinValue && LowerThanMinValueCancelEvent)
                            {
                                eve.IsCancelled = true;

                                if (m_cancelledEvent == null)
                                {
                                    m_cancelledEvent = new FeatureChangeCancelledEvent(FeatureType, eve.Target);
                                }
                                EventDispatcher.Singleton.Dispatch(m_cancelledEvent);
                            }
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        if (ValueModificationEnabled || eve.Reason == EFeatureChangeReason.Respawn)
                        {
                            // OldValue and NewValue are written onto the event even when the
                            // operation changes nothing.
                            int oldValue = Value;
                            eve.OldValue = oldValue;
                            
                            switch (eve.Operation)
                            {
                                case EOperationType.Add:
                                    int f = RoundToUnit(eve.Modifier);
                                    // Value is clamped while the base is not: with bounds 0 to 10,
                                    // Value 8 and Add 5, Value becomes 10 but the base becomes 13.
                                    Value += f;
                                    m_valueWithouthAddPercent += f;
                                    break;
                                case EOperationType.Set:
                                    int modifier = RoundToUnit(eve.Modifier);
                                    Value = modifier;
                                    m_valueWithouthAddPercent = modifier;
                                    break;
                                case EOperationType.AddPercent:
                                    // Unlike the Validator pass, the percentage stays accumulated,
                                    // and the modifier is not floored to Unit: base 100 with
                                    // AddPercent 10 twice gives 110 and then 120, not 121.
                                    m_addPercent += eve.Modifier;
                                    Value = Mathf.RoundToInt(m_valueWithouthAddPercent * (1 + m_addPercent / 100));
                                    break;
                                case EOperationType.AddPercentRelativeToMaxValue:
                                    int d = RoundToUnit(eve.Modifier / 100f * MaxValue);
                                    Value += d;
                                    m_valueWithouthAddPercent += d;
                                    break;
                            }

                            eve.NewValue = Value;
                        }
                        break;
                }
            }
        }

        void OnFeatureMinValueChangeEvent(PankapuEventArgs args)
        {
            AbstractFeatureMinValueChangeEvent eve = args.Event as AbstractFeatureMinValueChangeEvent;

            if (Owners.Contains(eve.Target) && MinValueModificationEnabled)
            {
                // Add shifts the bound by the modifier; any other operation replaces it.
                if (eve.Operation == EOperationType.Add)
                {
                    MinValue += eve.Modifier;
                }
                else
                {
                    MinValue = eve.Modifier;
                }
            }
        }

        void OnFeatureMaxValueChangeEvent(PankapuEventArgs args)
        {
            AbstractFeatureMaxValueChangeEvent eve = args.Event as AbstractFeatureMaxValueChangeEvent;

            if (Owners.Contains(eve.Target) && MaxValueModificationEnabled)
            {
                // Same rule as the minimum handler, gated by MaxValueModificationEnabled.
                if (eve.Operation == EOperationType.Add)
                {
                    MaxValue += eve.Modifier;
                }
                else
                {
                    MaxValue = eve.Modifier;
                }
            }
        }

        public int RoundToUnit(float value)
        {
            // Floors toward negative infinity, so with Unit 5 a modifier of 12 becomes 10 while
            // -12 becomes -15: losses round to a larger magnitude than gains.
            return (int)Mathf.Floor(value / Unit) * Unit;
        }
    }
}
