/*
 * Runs the Shym's hide-and-strike cycle as timers driven by the end events of its spawn, despawn
 * and attack. A finished spawn starts the attack delay. The weapon is then used if the body has
 * been seen by the main camera; otherwise the Shym sinks back into the ground. A finished attack
 * starts a short stay before despawning, and a finished ground despawn starts a wait that respawns
 * the Shym only while it is on screen.
 */
using UnityEngine;

namespace Pankapu
{
    public class ShymController : ActorController
    {
        public float DelayBeforeAttack = 1f;
        public float StayDespawnedDuration = 5;
        public float StaySpawnedAfterAttack = 1;
        public float NotVisibleAttackDuration = 20;
        
        public RendererVisibility BodyVisibility;

        private Shym m_target;

        private bool m_staySpawnedTimerEnabled;
        private float m_staySpawnedTimer;

        private bool m_stayDespawnedTimerEnabled;
        private float m_stayDespawnedTimer;

        private bool m_attack;
        private bool m_attackTimerEnabled;
        private float m_attackTimer;

        /// <summary>
        /// Latched true the first time the body is seen; it is cleared again only after enough
        /// unseen time accumulates in Run.
        /// </summary>
        private bool m_hasBeenVisible;
        private float m_hasBeenVisibleTimer;

        protected override void Awake ()
        {
            base.Awake ();

            m_target = (Shym)Target;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            BodyVisibility = null;
            m_target = null;
        }

        protected override void OnEnable ()
        {
            base.OnEnable ();

            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd,
			                                          EventDispatcher.EPriority.Condition,
			                                          onSpawnEndEventHandler);   
			
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd,
			                                          EventDispatcher.EPriority.Condition,
			                                          onDespawnEndEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd,
			                                          EventDispatcher.EPriority.Condition,
			                                          onAttackEndEventHandler);
        }
        protected override void OnDisable ()
        {
            base.OnDisable ();

            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd,
			                                             EventDispatcher.EPriority.Condition,
			                                             onSpawnEndEventHandler);   
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd,
			                                             EventDispatcher.EPriority.Condition,
			                                             onDespawnEndEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd,
			                                             EventDispatcher.EPriority.Condition,
			                                             onAttackEndEventHandler);
        }

        protected override void initializeVars ()
        {
            m_staySpawnedTimerEnabled = false;
            m_staySpawnedTimer = 0;

            m_stayDespawnedTimerEnabled = false;
            m_stayDespawnedTimer = 0;

            m_attackTimerEnabled = false;
            m_attack = false;

            m_hasBeenVisible = false;
            m_hasBeenVisibleTimer = 0;
        }
        
        protected override void compute(float deltaTime)
        {
            // Until the body has been seen, the unseen timer is held at zero, so its count starts
            // from the first sighting.
            if(!m_hasBeenVisible)
            {
                m_hasBeenVisible = BodyVisibility.IsVisibleByMainCamera;
                m_hasBeenVisibleTimer = 0;
            }

            if(m_attackTimerEnabled)
            {
                m_attackTimer += deltaTime;
                // Example: with DelayBeforeAttack at 1, the attack flag rises on the first update
                // where the accumulated time reaches 1 second. This timer keeps running while
                // dizzy.
                if(m_attackTimer >= DelayBeforeAttack)
                {
                    m_attack = true;
                    m_attackTimerEnabled = false;
                }
            }

            // While dizzy, a pending attack and the stay-spawned countdown are paused rather than
            // cancelled.
            if(!Target.IsDizzy)
            {
                if(m_attack)
                {
                    if(m_hasBeenVisible)
                    {
                        m_target.Weapon.Use();
                        // Use is retried each update until the weapon reports that it is
                        // attacking, then the flag drops.
                        m_attack = !m_target.Weapon.IsAttacking;
                    }
                    else
                    {
                        // An attack by a Shym not seen recently enough is dropped, and it returns
                        // to the ground instead.
                        m_attack = false;
                        Target.StartDespawn(ShymAnimator.DESPAWN_TO_GROUND_ID);
                    }
                }

                if(m_staySpawnedTimerEnabled)
                {
                    m_staySpawnedTimer += deltaTime;
                    if(m_staySpawnedTimer > StaySpawnedAfterAttack)
                    {
                        m_staySpawnedTimerEnabled = false;
                        Target.StartDespawn(ShymAnimator.DESPAWN_TO_GROUND_ID);
                    }
                }
            }
        }

        public override void Run ()
        {
            base.Run ();

            if(m_hasBeenVisible && !BodyVisibility.IsVisibleByMainCamera)
            {
                // The unseen time is not reset while the latch holds, so it sums every unseen
                // stretch. For example, 15 s off screen, back in view, then 6 s more off screen
                // exceeds a NotVisibleAttackDuration of 20.
                m_hasBeenVisibleTimer += Time.deltaTime;
                if(m_hasBeenVisibleTimer > NotVisibleAttackDuration)
                    m_hasBeenVisible = false;
            }

            if(m_stayDespawnedTimerEnabled)
            {
                m_stayDespawnedTimer += Time.deltaTime;
                // The respawn waits past the duration until the body is visible to the main
                // camera, so the Shym only rises on screen.
                if(m_stayDespawnedTimer > StayDespawnedDuration && BodyVisibility.IsVisibleByMainCamera)
                {
                    m_stayDespawnedTimerEnabled = false;
                    // A pooled SpawnAction performs the respawn with the ground spawn ID, which
                    // the animator and sound manager key their clip and sound on.
                    SpawnAction action = ActionPool<SpawnAction>.GetAction();
                    action.Target = Target;
                    action.LookupSpawnID = ShymAnimator.SPAWN_FROM_GROUND_ID;
                    action.Start();
                }
            }
        }
        
        private void onSpawnEndEventHandler(PankapuEventArgs args)
        {
            SpawnEndEvent e = (SpawnEndEvent)args.Event;
            if(e.Target == Target)
            {
                m_attackTimerEnabled = true;
                m_attackTimer = 0;
            }
        }
        private void onDespawnEndEventHandler(PankapuEventArgs args)
        {
            DespawnEndEvent e = (DespawnEndEvent)args.Event;
            // Death despawns are ignored, so death does not schedule a respawn here.
            if(e.Target == Target && e.DespawnID == ShymAnimator.DESPAWN_TO_GROUND_ID)
            {
                m_stayDespawnedTimerEnabled = true;
                m_stayDespawnedTimer = 0;
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = (AttackEndEvent)args.Event;
            // Every attack end of this weapon restarts the stay-spawned countdown from zero.
            if(e.Weapon == m_target.Weapon)
            {
                m_staySpawnedTimerEnabled = true;
                m_staySpawnedTimer = 0;
            }
        }
    }
}
