/*
 * When the aegis owner dodges with enough action points, spends ActionPointCost and spawns a line
 * of damaging brambles on the ground through SuwataBrambleManager. The brambles cover six units in
 * the dodge's world direction, spaced DistanceBetweenBramble apart. They grow in size and appear
 * one after another.
 */
using UnityEngine;
using Spine.Unity;

namespace Pankapu
{
    public class ArdourSuwataDodge : GameElement
    {
        public ArdourAegis Owner = null;
        public float RelativeDamages = 1.0f;
        public float DistanceBetweenBramble = 1.0f;
        public int ActionPointCost = 100;
        public float BrambleDelay = 0.1f;
        public float BrambleMinSizeFactor = 0.75f;

        /// <summary>
        /// Reused between dodges and reallocated only when the bramble count changes.
        /// </summary>
        private SuwataBrambleManager.SpawnInfo[] m_suwataBrambles = null;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Owner = null;
            m_suwataBrambles = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, OnDodgeStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, OnDodgeStartEventHandler);
        }

        //---------------------------------------------------------------//
        #region Event Handler

        private void OnDodgeStartEventHandler(PankapuEventArgs args)
        {
            DodgeStartEvent dodgeStartEvent = args.Event as DodgeStartEvent;
            if (dodgeStartEvent.Actor == Owner.Owner
                && Owner.Owner.ActionPointsFeature.Value >= ActionPointCost)
            {

                // A cost of zero skips the deduction but still spawns the brambles. A positive
                // cost is removed by adding its negative.
                if (ActionPointCost > 0)
                {
                    FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction();
                    action.Target = Owner.Owner;
                    action.FeatureType = EFeatureType.ActionPoints;
                    action.Operation = EOperationType.Add;
                    action.Reason = EFeatureChangeReason.Undefined;
                    action.Source = this;
                    action.BaseModifier = -ActionPointCost;
                    action.Start();
                }


                // The sign follows world direction. Facing right and dodging forward gives +6,
                // facing left and dodging forward gives -6, and a backward dodge flips either one.
                float distance = (LookingToTheRight ^ dodgeStartEvent.GoForward) ? -6.0f : 6.0f;
                float dir = Mathf.Sign(distance);
                float stepDist = 0.0f;
                float totalDist = Mathf.Abs(distance);
                // With a spacing of 1.0, count is 6 and the brambles sit at offsets 0 to 5 units.
                // A spacing above 6 gives zero brambles and an empty spawn list.
                int count = Mathf.FloorToInt(totalDist / DistanceBetweenBramble);
                if (m_suwataBrambles == null || m_suwataBrambles.Length != count)
                {
                    m_suwataBrambles = new SuwataBrambleManager.SpawnInfo[count];
                }

                // Damage is the aegis's damage points scaled by RelativeDamages and rounded. Every
                // bramble gets the same value.
                int damage = Mathf.RoundToInt((float)Owner.DamagePointsFeature.Value * RelativeDamages);

                for (int i = 0; i < count; i++)
                {
                    // Size grows linearly from BrambleMinSizeFactor and stays below 1. With 6
                    // brambles and a minimum of 0.75 it runs 0.75, 0.79 and on up to 0.96, and
                    // each bramble is delayed by i times BrambleDelay.
                    float sizeFactor = BrambleMinSizeFactor + ((float)i / (float)count) * (1.0f - BrambleMinSizeFactor);
                    // Backward marks brambles laid toward negative x, which is not the same as a
                    // backward dodge.
                    m_suwataBrambles[i] = new SuwataBrambleManager.SpawnInfo((distance < 0.0f ? SuwataLethalZone.EType.Backward : SuwataLethalZone.EType.Forward), i * BrambleDelay, (Position + new Vector3(stepDist, 0.0f)), sizeFactor, damage, Owner.Owner, EAegisType.Ardour, null);
                    stepDist += dir * DistanceBetweenBramble;
                }
                SuwataBrambleManager.Singleton.SpawnOnGround(Owner.Owner.GroundCollider, Owner.Owner.Ground, Position, m_suwataBrambles);
            }
        }

        #endregion
    }
}
