/*
 * Drives the Spine skeleton of a GhostBravery from dispatcher events and animation callbacks.
 * Attack, block and death starts raise BlockingAnimationCount and play their clips, while
 * AttackEnd and BlockEnd lower it, so each start must stay paired with its end. A blocked hit on
 * this actor plays a hit reaction that returns to the block cycle without touching the counter.
 * Invoked spawns keep the mesh hidden until the spawn FX calls DisplayBody. The death clip hands
 * off to DeathFX, whose FXEnd ends the despawn.
 */
using Spine;
using UnityEngine;


namespace Pankapu
{
    public class GhostBraveryAnimator : GravityActorAnimator
    {
        public DeathFX DeathFX;
        [Header("SpawnFX")]
        public Transform SpawnFxPosition;
        public Vector3 SpawnFxScale = Vector3.one;

        /// <summary>
        /// Spawn FX instance lent by EnemySpawnFxManager during an invoked spawn; it is set until
        /// its DisplayBody callback runs, and null otherwise.
        /// </summary>
        private EnemySpawnFx m_spawnFx;

        /// <summary>
        /// Typed view of Actor, null when Actor is not a GhostBravery; it is used to reach the
        /// swords when an attack clip ends.
        /// </summary>
        private GhostBravery m_actor;

        private bool m_dodgeForward;

        /// <summary>
        /// Clips for entering a block: a startup clip, then the cycle clip, which is the only entry
        /// passed true.
        /// </summary>
        private ActorAnimator.AnimationInfo[] m_blockAnimations = new ActorAnimator.AnimationInfo[]
        {
            new ActorAnimator.AnimationInfo("OK_block_01_startup", false, 0, 0),
            new ActorAnimator.AnimationInfo("OK_block_02_cycle", true, 0, 0)
        };
        /// <summary>
        /// Reaction to a blocked hit. It ends on the same cycle clip as m_blockAnimations, so both
        /// sequences settle on that clip.
        /// </summary>
        private ActorAnimator.AnimationInfo[] m_blockHitAnimations = new ActorAnimator.AnimationInfo[]
        {
            new ActorAnimator.AnimationInfo("OK_block_hit", false, 0, 0),
            new ActorAnimator.AnimationInfo("OK_block_02_cycle", true, 0, 0)
        };

        protected override void Awake()
        {
            base.Awake();

            // This animator drives only the first skeleton in Skeletons.
            Skeleton = Skeletons[0];

            m_actor = Actor as GhostBravery;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            DeathFX = null;
            SpawnFxPosition = null;
            m_spawnFx = null;

            m_actor = null;
        }

        protected override void initializeVars()
        {
            base.initializeVars();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Condition, onBlockStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.BlockEnd, EventDispatcher.EPriority.Condition, onBlockEndEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Condition, onBlockStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.BlockEnd, EventDispatcher.EPriority.Condition, onBlockEndEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Invoked spawns hide the body and let the spawn FX reveal it; any other spawn ID
            // shows the body at once.
            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                Skeleton.GetComponent<MeshRenderer>().enabled = false;

                m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
                m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
                m_spawnFx.gameObject.SetActive(true);
            }
            else
            {
                Skeleton.GetComponent<MeshRenderer>().enabled = true;
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
        {
            // Unsubscribing makes this callback fire once per spawn; the mesh is shown and the
            // spawn ended only from here.
            m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
            m_spawnFx = null;

            Skeleton.GetComponent<MeshRenderer>().enabled = true;
            Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            if (e.DespawnID == DESPAWN_ID_DEATH)
            {
                // The death clip raises the counter and nothing here lowers it; the despawn ends
                // through the DeathFX callbacks after the clip.
                ++BlockingAnimationCount;

                PlayAnimation(DEATH, false, 0, 0);
            }
        }

        private void OnDeathFXHideBodyventHandler(object sender, System.EventArgs args)
        {
            // Each DeathFX handler removes itself because both are added again every time the
            // death clip ends.
            DeathFX.HideBody -= OnDeathFXHideBodyventHandler;
            Skeleton.GetComponent<MeshRenderer>().enabled = false;
        }

        private void OnDeathFXEndEventHandler(object sender, System.EventArgs args)
        {
            DeathFX.FXEnd -= OnDeathFXEndEventHandler;
            Actor.EndDespawn();
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Only melee attacks by this actor are animated, and AttackEnd uses the same filter,
            // which keeps the counter balanced.
            if (e.Weapon.Owner == Actor && !e.Weapon.IsProjectile)
            {
                ++BlockingAnimationCount;

                PlayBaseAttack(e.AttackId, e.Combo, !Actor.IsGrounded);
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;
            if (e.Weapon.Owner == Actor && !e.Weapon.IsProjectile)
            {
                --BlockingAnimationCount;
            }
        }

        private void onBlockStartEventHandler(PankapuEventArgs args)
        {
            BlockStartEvent e = args.Event as BlockStartEvent;

            if (e.Actor == Actor)
            {
                // Block handlers are registered only at Condition priority, so only the Condition
                // case acts.
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Condition:
                        {
                            ++BlockingAnimationCount;

                            PlayAnimations(m_blockAnimations);
                        }
                        break;
                }
            }
        }

        private void onBlockEndEventHandler(PankapuEventArgs args)
        {
            BlockEndEvent e = args.Event as BlockEndEvent;

            if (e.Actor == Actor)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Condition:
                        {
                            // This pairs with the increment in onBlockStartEventHandler, so the
                            // counter stays raised for the whole block.
                            --BlockingAnimationCount;
                        }
                        break;
                }
            }
        }

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;

            // Only blocked hits on this actor react. The counter is not changed here because the
            // block already holds it.
            if (e.Target == Actor && e.IsBlocked)
            {
                PlayAnimations(m_blockHitAnimations);
            }
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string name = trackEntry.Animation.Name;

            if (name == DEATH)
            {
                // The death FX is wired only after the death clip ends: HideBody hides the mesh
                // and FXEnd calls EndDespawn.
                DeathFX.HideBody += OnDeathFXHideBodyventHandler;
                DeathFX.FXEnd += OnDeathFXEndEventHandler;
                DeathFX.gameObject.SetActive(true);
            }
            else if (name.StartsWith(ATTACK_PREFIX) && m_actor.GroundSword.IsAttacking)
            {
                // An attack clip ends the attack still open on the matching sword, using
                // GetBaseAttackId for the ground (false) or air (true) variant. A sword whose
                // attack has already ended is skipped.
                m_actor.GroundSword.EndAttackById(GetBaseAttackId(false));
            }
            else if (name.StartsWith(ATTACK_AIR_PREFIX) && m_actor.AirSword.IsAttacking)
            {
                m_actor.AirSword.EndAttackById(GetBaseAttackId(true));
            }
        }
    }
}
