/*
 * Combo weapon that throws pooled projectiles on a schedule per combo. When its own attack starts,
 * it resets a timer and throws every projectile whose entry in ThrowTimers has been reached. Each
 * Run advances the timer and throws the rest, with each index thrown at most once per attack.
 * ThrowProjectile fills a projectile with owner, source and damage source and lets the subclass
 * place it. It then activates, initializes and starts the projectile. The attack's end stops the
 * schedule, and the weapon can end its own attack once every entry has been thrown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pankapu
{
    public abstract class ThrowingWeapon : ComboWeapon
    {
        public ComboInfoList Combos;
        /// <summary>
        /// When true, the weapon ends its attack as soon as the thrown count equals the number of
        /// ThrowTimers entries.
        /// </summary>
        public bool EndAttackWhenAllProjectilesAreThrowed;

        public Projectile ProjectilePrefab;
        /// <summary>
        /// When true, each projectile starts its combo at this weapon's current combo index.
        /// </summary>
        public bool SyncProjectileCombo;
        /// <summary>
        /// Created in Awake from ProjectilePrefab and destroyed in OnDestroy. Projectiles come from
        /// here through instantiateProjectile.
        /// </summary>
        private MonoBehaviourPool<Projectile> m_projectilePool;
        // cache
        private bool m_throwTimerEnabled;
        /// <summary>
        /// Advanced with unscaled Time.deltaTime, unlike the projectiles' own scaled time.
        /// </summary>
        private float m_throwTimer;
        /// <summary>
        /// Indices into the current combo's ThrowTimers already thrown during this attack. Cleared
        /// at each attack start.
        /// </summary>
        protected HashSet<int> m_projectilesThrowed = new HashSet<int>();

        /// <summary>
        /// timeElapsedSinceThrow is how late the throw is. Example: timer 0.2 reached when
        /// m_throwTimer is 0.25 gives 0.05, so a subclass can advance the projectile accordingly.
        /// </summary>
        public abstract void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index);

        protected override AbstractComboInfo GetComboAt(int index)
        {
            return Combos[index];
        }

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

        protected override void Awake()
        {
            base.Awake();

            // The pool starts empty and gets its objects on demand from GetObject.
            m_projectilePool = new MonoBehaviourPool<Projectile>(ProjectilePrefab, 0, true, null);
            CacheManager.Singleton.AddItem(ProjectilePrefab);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Guards against an Awake that did not create the pool before OnDestroy.
            if (m_projectilePool != null)
            {
                m_projectilePool.Destroy();
                m_projectilePool = null;
            }
            ProjectilePrefab = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler
            (EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler
            (EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler
            (EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler
            (EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
        }

        ////////////
        // Update //
        ////////////

        public override void Run()
        {
            base.Run();

            CheckProjectilesToThrow();
        }

        ////////////
        // ThrowingWeapon //
        ////////////

        private void CheckProjectilesToThrow()
        {
            if (m_throwTimerEnabled)
            {
                m_throwTimer += Time.deltaTime;

                for (int i = 0; i < CurrentCombo.ThrowTimers.Length; i++)
                {
                    float projectileTimer = CurrentCombo.ThrowTimers[i];

                    // Example: ThrowTimers [0, 0.3, 0.3] with m_throwTimer at 0.35 throws both
                    // indices 1 and 2 in the same frame, each with 0.05 elapsed.
                    if ((!m_projectilesThrowed.Contains(i))
                        && m_throwTimer >= projectileTimer)
                    {
                        ThrowProjectile(i, m_throwTimer - projectileTimer);
                    }
                }

                // With an empty ThrowTimers array, 0 equals 0, so the attack ends on the first
                // check when this option is on.
                if (EndAttackWhenAllProjectilesAreThrowed
                    && m_projectilesThrowed.Count == CurrentCombo.ThrowTimers.Length)
                {
                    EndAttack(false);
                }
            }
        }

        protected void ThrowProjectile(int index = 0, float timeElapsedSinceThrow = 0f)
        {
            // Virtual so subclasses can supply projectiles without the pool.
            Projectile projectile = instantiateProjectile();
            projectile.Owner = Owner;
            projectile.SourceWeapon = this;
            projectile.RelativeDamagesSource = RelativeDamagesSource;
            if (SyncProjectileCombo)
                projectile.StartCombo = CurrentComboIndex;

            // The subclass sets up the projectile while it is still inactive. SetActive runs its
            // OnEnable, which registers its handlers before Initialize and StartAttack.
            InitializeProjectile(projectile, timeElapsedSinceThrow, index);

            projectile.gameObject.SetActive(true);
            projectile.Initialize();
            projectile.StartAttack();

            // Recorded after launch, so the index is not thrown again during this attack.
            m_projectilesThrowed.Add(index);
        }

        protected virtual Projectile instantiateProjectile()
        {
            return m_projectilePool.GetObject();
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            // control scope
            if (e.Weapon != this)
                return;

            // Only the Condition priority is registered, so this is the only case handled.
            switch (args.Priority)
            {
                case EventDispatcher.EPriority.Condition:

                    // The subclass hook runs before the throw state is reset.
                    onAttackStartConditionImpl();
                    // init attributes
                    m_projectilesThrowed.Clear();
                    m_throwTimer = 0;
                    // The immediate CheckProjectilesToThrow call below also adds one
                    // Time.deltaTime before comparing. Entries at or below that value are thrown
                    // in the attack-start frame.
                    m_throwTimerEnabled = true;

                    // re-loop to activate projectile with timer <= 0
                    CheckProjectilesToThrow();
                    break;
            }
        }

        protected virtual void onAttackStartConditionImpl()
        {
            // nothing to do
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;

            // control scope
            if (e.Weapon != this)
                return;

            // The subclass hook runs before the timer stops. Projectiles not yet thrown are never
            // thrown for this attack.
            onAttackEndImpl();
            m_throwTimerEnabled = false;
        }

        protected virtual void onAttackEndImpl()
        {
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
            /// Times in the weapon's unscaled timer, one entry per projectile. The index of each
            /// entry is passed to InitializeProjectile.
            /// </summary>
            public float[] ThrowTimers = new float[0];
        }
    }
}
