/*
 * Life point stat with min and max change events that also registers a ModifierSetter-priority
 * handler on its change event. That handler rewrites two kinds of event: one whose Source is a
 * LethalZone with CauseDeath, and one with the Suicide reason. Each becomes an Add of minus the
 * current Value, with resistance and invulnerability disallowed, so the computed result is zero.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class LifePointsFeature : AbstractFeature
    {
        //== Protected methods ==//
        public LifePointsFeature(GameElement owner) 
            : base(owner) { }


        //== Public properties ==//
        public override EFeatureType FeatureType
        { 
            get { return EFeatureType.LifePoints; } 
        }


        public override EEventType ChangeEvent
        { 
            get { return EEventType.LifePointsChange; } 
        }

        public override EEventType MinValueChangeEvent
        { 
            get { return EEventType.LifePointsMinValueChange; } 
        }

        public override EEventType MaxValueChangeEvent
        { 
            get { return EEventType.LifePointsMaxValueChange; } 
        }


        //== Public methods ==//
        public override void Initialize(int baseValue, int minValue = int.MinValue, int maxValue = int.MaxValue)
        {
            base.Initialize(baseValue, minValue, maxValue);

            // Extra handler beside the two base registrations; Uninitialize removes it again after
            // the base handlers.
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.ModifierSetter, OnLifePointsChangeEventHandler);
        }

        public override void Uninitialize()
        {
            base.Uninitialize();

            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.ModifierSetter, OnLifePointsChangeEventHandler);
        }


        //== Private methods ==//
        void OnLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent eve = args.Event as LifePointsChangeEvent;

            // Only events targeting this feature's owners are rewritten; other reasons pass
            // through untouched.
            if (Owners.Contains(eve.Target))
            {
                switch (eve.Reason)
                {
                    case EFeatureChangeReason.LethalZone:
                        LethalZone zone = eve.Source as LethalZone;
                        // Unity object truthiness rejects both null and destroyed zones, and a
                        // Source of another type casts to null, so those events keep their
                        // original operation.
                        if (zone)
                        {
                            if (zone.CauseDeath)
                            {
                                eve.AllowResistance = false;
                                eve.AllowInvulnerability = false;

                                eve.Operation = EOperationType.Add;
                                // Adding minus Value lands on zero when Unit is 1: Value 30 gives
                                // Modifier -30 and a target of 0.
                                eve.Modifier = -Value;
                            }
                        }
                        break;
                    case EFeatureChangeReason.Suicide:
                        eve.AllowResistance = false;
                        eve.AllowInvulnerability = false;

                        eve.Operation = EOperationType.Add;
                        // Same rewrite without any zone check, replacing whatever Operation and
                        // Modifier the event carried.
                        eve.Modifier = -Value;
                        break;
                }
            }
        }
    }
}
