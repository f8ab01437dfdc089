/*
 * Action point stat that reuses the base clamped-value logic and binds it to the action point
 * change and max-value events, with no min-value event.
 */
using UnityEngine;

namespace Pankapu
{
    public class ActionPointsFeature : AbstractFeature
    {
        //== Protected methods ==//
        public ActionPointsFeature(GameElement owner)
            : base(owner)
        {
            // Spending below the minimum is cancelled and reported; MinValue 0 holds until
            // Initialize assigns its minValue argument.
            LowerThanMinValueCancelEvent = true;
            MinValue = 0;
        }


        //== Public properties ==//
        public override EFeatureType FeatureType
        { 
            get { return EFeatureType.ActionPoints; } 
        }


        public override EEventType ChangeEvent
        { 
            get { return EEventType.ActionPointsChange; } 
        }

        public override EEventType MaxValueChangeEvent
        { 
            get { return EEventType.ActionPointsMaxValueChange; } 
        }
    }
}
