/*
 * Combo weapon that stuns what it reaches. When the Spine animation fires a "colliderActive" event
 * during an attack, it asks the subclass for targets. It then starts a pooled DizzinessAction on
 * each target, using the stun settings of the current combo. Combos are kept in a serializable
 * list indexed by combo number.
 */
using Pankapu.Helper;
using Spine;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public abstract class StunningWeapon : ComboWeapon
    {
        public ComboInfoList Combos;

        /// <summary>
        /// Reused for every collider event: it is cleared, then refilled by findTargets.
        /// </summary>
        protected List<Actor> m_targets = new List<Actor>();

        protected abstract void findTargets(ref List<Actor> targets);

        protected override AbstractComboInfo GetComboAt(int index)
        {
            // The index must lie within Combos.Items, or the array access throws.
            return Combos[index];
        }

        public new ComboInfo CurrentCombo
        {
            get
            {
                // The as-cast yields null if the base combo is not this class's ComboInfo.
                return base.CurrentCombo as ComboInfo;
            }

            protected set
            {
                base.CurrentCombo = value;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Combos = null;
            m_targets = null;
        }

        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if (IsAttacking)
            {
                // The event name must match the animation data exactly, or no stun is applied.
                if (e.Data.Name == "colliderActive")
                {
                    m_targets.Clear();
                    findTargets(ref m_targets);

                    foreach (Actor target in m_targets)
                    {
                        // Each target gets its own pooled action, filled with the current combo's
                        // duration, reason and gravity flag before Start.
                        DizzinessAction a = ActionPool<DizzinessAction>.GetAction();
                        a.Target = target;
                        a.Duration = CurrentCombo.StunDuration;
                        a.Reason = CurrentCombo.StunReason;
                        a.DisableGravity = CurrentCombo.StunDisableGravity;
                        a.Start();
                    }
                }
            }
        }

        [Serializable]
        public class ComboInfoList
        {
            public ComboInfo[] Items = new ComboInfo[0];

            public ComboInfo this[int index]
            {
                get
                {
                    return Items[index];
                }
            }
        }

        [Serializable]
        new public class ComboInfo : AbstractWeapon.AbstractComboInfo
        {
            /// <summary>
            /// These defaults apply to newly created entries: duration 1.0, gravity kept, reason
            /// Undefined.
            /// </summary>
            public float StunDuration = 1.0f;
            public bool StunDisableGravity = false;
            public EDizzinessReason StunReason = EDizzinessReason.Undefined;
        }
    }
}
