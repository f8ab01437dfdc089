/*
 * Activable weapon that gives the player's current aegis a temporary percentage boost to damage
 * points. Each attack start indicator stops any running boost and takes a FeatureChangeAction from
 * the pool. The action is configured from the current combo's multiplier and duration, then
 * started. Its OnStopped event clears the state afterwards. DamageBoostEnabled raises
 * DamageBoostStateChanged only when the value actually changes.
 */
using System;

namespace Pankapu
{
    public class BraveryTimakoDamageBoost : ActivableWeapon
    {
        public ComboInfoList Combos;

        /// <summary>
        /// Boost action currently tracked, or null after it stops.
        /// </summary>
        private FeatureChangeAction m_damageBoost;
        private bool m_damageBoostEnabled;
        public bool DamageBoostEnabled
        {
            get
            {
                return this.m_damageBoostEnabled;
            }
            private set
            {
                // Setting the same value returns early, so listeners hear only real transitions.
                if (this.m_damageBoostEnabled == value)
                {
                    return;
                }

                this.m_damageBoostEnabled = value;
                if (this.DamageBoostStateChanged != null)
                    this.DamageBoostStateChanged.Invoke(this, this.m_eventArgs);
            }
        }
        /// <summary>
        /// Raised with the shared m_eventArgs instance whenever DamageBoostEnabled flips.
        /// </summary>
        public event EventHandler DamageBoostStateChanged;

        public UnityEngine.GameObject FX;

        private System.EventArgs m_eventArgs = new System.EventArgs();


        protected override void OnDestroy()
        {
            base.OnDestroy();
            // On destroy, a tracked boost is detached and the flag cleared, which notifies
            // listeners if it was on.
            if (this.m_damageBoost != null)
            {
                this.m_damageBoost.OnStopped -= this.onActionStopEventHandler;
                this.DamageBoostEnabled = false;
            }
            this.FX = null;
            this.m_eventArgs = null;
        }

        protected override AbstractComboInfo GetComboAt(int index)
        {
            // Direct array lookup; an index outside Combos.Items throws.
            return this.Combos[index];
        }
        /// <summary>
        /// Hides the base property with a typed view; it yields null if the base combo is not a
        /// ComboInfo.
        /// </summary>
        public new ComboInfo CurrentCombo
        {
            get
            {
                return base.CurrentCombo as ComboInfo;
            }
            protected set
            {
                base.CurrentCombo = value;
            }
        }

        protected override void onAttackStartIndicatorImpl()
        {
            base.onAttackStartIndicatorImpl();

            // The previous action is stopped before a new one replaces it.
            if (this.m_damageBoost != null)
            {
                this.m_damageBoost.Stop();
            }

            this.m_damageBoost = ActionPool<FeatureChangeAction>.GetAction();
            this.m_damageBoost.FeatureType = EFeatureType.DamagePoints;
            this.m_damageBoost.Operation = EOperationType.AddPercent;
            // The multiplier becomes an added percentage: 2 gives +100, 1.5 gives +50.
            this.m_damageBoost.BaseModifier = (this.CurrentCombo.DamagesMultiplier - 1) * 100;
            this.m_damageBoost.Duration = this.CurrentCombo.Duration;
            // The boost targets Player.Singleton's current aegis, while Owner is recorded as the
            // source.
            this.m_damageBoost.Target = Player.Singleton.CurrentAegis;
            this.m_damageBoost.Source = this.Owner;
            this.m_damageBoost.Weapon = this;
            this.m_damageBoost.Start();

            // The stop listener and the enabled flag are set only if the action is still running
            // after Start.
            if (this.m_damageBoost.IsRunning)
            {
                this.m_damageBoost.OnStopped += this.onActionStopEventHandler;
                this.DamageBoostEnabled = true;
            }

            // The FX object is activated on every activation, whether or not the boost is running.
            this.FX.SetActive(true);
        }

        private void onActionStopEventHandler(object sender, EventArgs e)
        {
            // Detaches, clears the flag and drops the reference, so the next activation starts
            // from nothing.
            this.m_damageBoost.OnStopped -= this.onActionStopEventHandler;
            this.DamageBoostEnabled = false;
            this.m_damageBoost = null;
        }

        [System.Serializable]
        public class ComboInfoList
        {
            /// <summary>
            /// Empty by default; entries are serialised and filled in from the inspector.
            /// </summary>
            public ComboInfo[] Items = new ComboInfo[] { };

            public ComboInfo this[int index]
            {
                get
                {
                    return this.Items[index];
                }
            }
        }

        [System.Serializable]
        public class ComboInfo : AbstractWeapon.AbstractComboInfo
        {
            /// <summary>
            /// Defaults: double damage, with a Duration of 15 passed to the boost action.
            /// </summary>
            public float DamagesMultiplier = 2;
            public float Duration = 15f;
        }
    }
}
