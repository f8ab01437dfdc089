/*
 * Drives the Gelaflor's Spine animations and its separate sphere visuals. Awake detaches the
 * sphere transform, and LateRun then keeps it at the body position plus its original offset while
 * it scrolls each sphere's texture. LateRun also chooses the fall and idle loops from the grounded
 * state, velocity, running and attacking. Attack start events play the base attack, Spine events
 * start movement, end movement and start jumps, and the end of a death or attack animation ends
 * the despawn or the weapon attack. An invoked spawn hides the body until the spawn effect asks to
 * show it, and only then ends the spawn.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
    public class GelaflorAnimator : DizzyActorAnimator
    {
        public GravityActorMovementBehaviour Behaviour;
        public GelaflorController Controller;
        public SkeletonAnimation Body;
        public GameObject DeathFX;
        public Vector3 SpawnFxScale = Vector3.one;
        [Header("SpawnFX")]
        public Transform SpawnFxPosition;
        [Header("Sphere")]
        public Transform SpheresTransform;
        public SphereInfo[] Spheres;

        /// <summary>
        /// The spheres' local offset, captured before they are detached and added to the body
        /// position every frame.
        /// </summary>
        private Vector3 m_spheresOffset;
        private EnemySpawnFx m_spawnFx;
        private Gelaflor m_actor;

        /// <summary>
        /// One scrolling sphere renderer, with its texture offset speed in texture units per
        /// second.
        /// </summary>
        [System.Serializable]
        public class SphereInfo
        {
            public Renderer Sphere;
            public Vector2 TextureOffsetSpeed = Vector2.one;
        }

        /// <summary>
        /// Overridden with an empty body, so no base initializeVars is called from here.
        /// </summary>
        protected override void initializeVars()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            // The offset is read before SetParent(null, true), which keeps the spheres in place in
            // the world; from then on they no longer follow the body, and LateRun moves them by
            // hand.
            m_spheresOffset = SpheresTransform.localPosition;
            SpheresTransform.SetParent(null, true);
            m_actor = Actor as Gelaflor;
            // Points the base Skeleton at Body, so the inherited animation calls drive this mesh.
            Skeleton = Body;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Behaviour = null;
            Controller = null;
            Body = null;
            DeathFX = null;
            SpawnFxPosition = null;
            SpheresTransform = null;
            Spheres = null;
            m_spawnFx = null;
            m_actor = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
        }

        public override void LateRun()
        {
            base.LateRun();
            if (Actor.HasSpawned || Actor.IsSpawning)
            {
                if (!Actor.IsFreezing)
                {
                    for (int i = 0; i < Spheres.Length; i++)
                    {
                        // Offsets add up every frame: a speed of (1, 0.5) with a deltaTime of 0.02
                        // adds (0.02, 0.01). Renderer.material gives this renderer its own
                        // material instance, and scrolling pauses while the actor is freezing.
                        Spheres[i].Sphere.material.mainTextureOffset += Spheres[i].TextureOffsetSpeed * Time.deltaTime;
                    }
                }
                // The spheres follow the body even while scrolling is frozen.
                SpheresTransform.position = Position + m_spheresOffset;
            }
            
            if (!MovableActor.IsDespawning && !MovableActor.IsDizzy)
            {
                if (!MovableActor.IsGrounded)
                {
                    // The fall loop starts only once the downward velocity goes below -2, so a dip
                    // to -1 keeps the current animation. The name check stops the loop from
                    // restarting every frame.
                    if (Behaviour.LocalVelocity.y < -2 && Skeleton.AnimationName != JUMP_FALL)
                    {
                        PlayAnimation(JUMP_FALL, true, 0f, 0f);
                    }
                }
                else
                {
                    // The idle loop needs the actor grounded, with no horizontal velocity, not
                    // running and with no weapon attack in progress.
                    if (Behaviour.LocalVelocity.x == 0 && !Controller.IsRunning && !m_actor.Weapon.IsAttacking)
                    {
                        if(CurrentTrackEntry == null || CurrentTrackEntry.Animation.Name != STATIC)
                        {
                            PlayAnimation(IdleAnimation, true, 0f, 0f);
                        }
                    }
                }
            }
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Both the owner and the weapon instance are checked, so only this Gelaflor's own
            // throwing weapon plays the base attack.
            if (e.Weapon.Owner == Actor)
            {
                if (e.Weapon == m_actor.Weapon)
                {
                    PlayBaseAttack(e.AttackId, e.Combo, false);
                }
            }
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);
            // An invoked spawn hides the body mesh and shows the spawn effect. The spawn ends
            // later in onSpawnFxDisplayBodyEventHandler, not here. Other spawns only show the
            // spheres.
            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                Skeleton.GetComponent<MeshRenderer>().enabled = false;
                m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
                m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
                m_spawnFx.gameObject.SetActive(true);
            }
            else
            {
                SpheresTransform.gameObject.SetActive(true);
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
        {
            // Unsubscribes and drops the reference before showing the body, so each spawn effect
            // ends the spawn only once.
            m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
            m_spawnFx = null;
            Skeleton.GetComponent<MeshRenderer>().enabled = true;
            SpheresTransform.gameObject.SetActive(true);
            Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            // Only death despawns are handled. The blocking count is raised, the death effect is
            // shown, DEATH plays once and the spheres are hidden. The despawn ends when
            // onAnimationEndEventHandler sees DEATH or DEATH_AIR finish.
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                BlockingAnimationCount++;
                DeathFX.SetActive(true);
                PlayAnimation(DEATH, false, 0f, 0f);
                SpheresTransform.gameObject.SetActive(false);
            }
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);
            string animationName = trackEntry.Animation.Name;
            if (animationName == DEATH || animationName == DEATH_AIR)
            {
                Actor.EndDespawn();
            }

            // When any attack animation finishes while the weapon is still attacking, the weapon's
            // base attack ends, so the attack lasts as long as its animation.
            if (animationName.StartsWith(ATTACK_PREFIX))
            {
                if (m_actor.Weapon.IsAttacking)
                {
                    m_actor.Weapon.EndAttackById(GetBaseAttackId(false));
                }
            }
        }

        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);
            // Spine event names drive motion: "startMoving" and "endMoving" bracket the movement,
            // and "startJumping" starts a jump.
            if (e.Data.Name == "startMoving")
            {
                MovableActor.StartMovement();
            }
            else if (e.Data.Name == "endMoving")
            {
                MovableActor.EndMovement();
            }
            else if (e.Data.Name == "startJumping")
            {
                MovableActor.StartJump(true);
            }
        }
    }
}
