/*
 * Damage point stat that reuses the base clamped-value handling with only a change event, so no
 * min or max change handlers are registered.
 */
using UnityEngine;

namespace Pankapu
{
    public class DamagePointsFeature : AbstractFeature
    {
        //== Protected methods ==//
        public DamagePointsFeature(GameElement owner) 
            : base(owner) { }


        //== Public properties ==//
        public override EFeatureType FeatureType
        { 
            get { return EFeatureType.DamagePoints; } 
        }


        public override EEventType ChangeEvent
        { 
            get { return EEventType.DamagePointsChange; } 
        }
    }
}
