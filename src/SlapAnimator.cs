/*
 * Drives the Slap enemy's Spine animations in response to dispatched events about its own weapon,
 * and calls back into the weapon and actor when key animations end. When an attack starts, the
 * catch startup animation plays. When that startup completes, the weapon is activated. A grapple
 * starts a catch timer and raises the sorting order. When the timer runs out, the throw animation
 * plays, and the end of the throw or of a miss restores the order and ends the attack. A blocked
 * slap starts a timed stun whose destun animation ends the weapon's dizziness.
 * BlockingAnimationCount is raised and lowered in pairs across these handlers.
 */
using UnityEngine;

namespace Pankapu {
    public class SlapAnimator : DizzyActorAnimator {
        /// <summary>
        /// Played in order when a grapple starts: the one-shot success animation, then the looping
        /// hold; the success animation's end makes the weapon hit the grappled actors.
        /// </summary>
        private static AnimationInfo[] s_animationsCatchSuccess = new AnimationInfo[] {
            new AnimationInfo(ANIMATION_NAME_CATCH_SUCCESS, false),
            new AnimationInfo(ANIMATION_NAME_CATCH_LOOP, true)
        };
        /// <summary>
        /// Played in order when the slap is blocked: the one-shot blocked reaction, then the
        /// stunned loop that stays until the stun timer plays the destun.
        /// </summary>
        private static AnimationInfo[] s_animationsCatchBlocked = new AnimationInfo[] {
            new AnimationInfo(ANIMATION_NAME_CATCH_BLOCKED, false),
            new AnimationInfo(ANIMATION_NAME_STUNNED_LOOP, true)
        };
        /// <summary>
        /// Spawn ID that plays the spawn animation; SlapSoundManager compares against it to play
        /// the spawn sound.
        /// </summary>
        public const string SPAWN_ID_FROM_GROUND = "FromGround";
        /// <summary>
        /// Despawn ID that despawnStartImpl treats like death, playing DEATH and waiting for it to
        /// end.
        /// </summary>
        public const string DESPAWN_ID_FROM_GROUND = "ToGround";
        private const string ANIMATION_NAME_SPAWN = "OK_spawn";
        private const string ANIMATION_NAME_DESTUN = "OK_destun";
        private const string ANIMATION_NAME_STUNNED_LOOP = "OK_stunned_loop";
        private const string ANIMATION_NAME_CATCH_THROW = "OK_catch_throw";
        private const string ANIMATION_NAME_CATCH_FAIL = "OK_catch_fail";
        private const string ANIMATION_NAME_CATCH_STARTUP = "OK_catch_startup";
        private const string ANIMATION_NAME_CATCH_SUCCESS = "OK_catch_success";
        private const string ANIMATION_NAME_CATCH_LOOP = "OK_catch_loop";
        private const string ANIMATION_NAME_CATCH_BLOCKED = "OK_catch_blocked";
        private const string ANIMATION_NAME_HIT_STUNNED = "OK_hit_stunned";
        private const string ANIMATION_NAME_HIT_STATIC = "OK_hit_static";

        public Spine.Unity.SkeletonAnimation Body;
        public Renderer Renderer;

        [Header("SpawnFX")]
        public Transform SpawnFxPosition;
        private EnemySpawnFx m_spawnFx;

        /// <summary>
        /// True while the blocked-slap stun lasts; it picks the hit animation for other dizziness
        /// and, in endDizziness, whether the stunned loop resumes.
        /// </summary>
        private bool m_isStunned;
        /// <summary>
        /// Stun timer: progress grows by Time.deltaTime in Run until it exceeds Slap.StunDuration,
        /// then the destun plays once.
        /// </summary>
        private bool m_isStunnedTimerEnabled;
        private float m_isStunnedTimerProgress;

        /// <summary>
        /// Catch timer started on grapple; once progress exceeds Slap.Weapon.CatchDuration, Run
        /// plays the throw once.
        /// </summary>
        private bool m_catchTimerEnabled;
        private float m_catchTimerProgress;

        /// <summary>
        /// Sorting order saved when a grapple raises it; restored when the throw or fail animation
        /// ends.
        /// </summary>
        private int m_initialSortingOrder;

        /// <summary>
        /// Sorting order the body renderer uses while it holds a grappled actor.
        /// </summary>
        public int GrappleSortingOrder = 20;

        public Vector3 SpawnFxScale = Vector3.one;

        /// <summary>
        /// Loop played on a second animation state created at spawn and applied to the body
        /// skeleton in LateRun.
        /// </summary>
        const string FX_LOOP = "OK_FX_loop";

        public Slap Slap {
            get;
            protected set;
        }

        /// <summary>
        /// Handle from ActorStunStarsManager.Spawn, given back to Despawn when the weapon's own
        /// dizziness ends.
        /// </summary>
        private int m_stunId;

        /// <summary>
        /// Null until the first spawn; LateRun skips it while null.
        /// </summary>
        private Spine.AnimationState m_fxAnimationState;

        /// <summary>
        /// Resets only the stun and catch flags and timers; the saved sorting order and stun handle
        /// are left as they are.
        /// </summary>
        protected override void initializeVars() {
            m_isStunned = false;
            m_isStunnedTimerEnabled = false;
            m_isStunnedTimerProgress = 0f;

            m_catchTimerEnabled = false;
            m_catchTimerProgress = 0f;
        }

        protected override void Awake() {
            // Body is copied into the inherited Skeleton ahead of the base call; LateRun and the
            // spawn code read it through Skeleton.
            Skeleton = Body;
            base.Awake();
            // Null when the actor is not a Slap, and every handler below dereferences it.
            Slap = Actor as Slap;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            Body = null;
            Renderer = null;
            SpawnFxPosition = null;
            m_spawnFx = null;
            Slap = null;
            m_fxAnimationState = null;
        }

        protected override void PlayAppropriateAnimationImpl() {
            PlayAnimation(IdleAnimation, false, 0f, 0f);
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Registered at display priority; each handler compares the event's weapon with
            // Slap.Weapon, so events from other weapons are ignored.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Display, OnWeaponGrappleActorStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, OnWeaponDesactivationEventHandler);
        }

        protected override void OnDisable() {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Display, OnWeaponGrappleActorStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, OnWeaponDesactivationEventHandler);
        }

        public override void Run() {
            base.Run();
            // Example: with StunDuration 2, the frame whose sum of deltas first passes 2 s plays
            // the destun and stops the timer; the destun's end then calls
            // Slap.Weapon.EndDizziness.
            if(m_isStunnedTimerEnabled) {
                m_isStunnedTimerProgress += Time.deltaTime;
                if(m_isStunnedTimerProgress > Slap.StunDuration) {
                    PlayAnimation(ANIMATION_NAME_DESTUN, false);
                    m_isStunnedTimerEnabled = false;
                }
            }

            // With SlapWeapon's default CatchDuration of 1, the throw starts on the first frame
            // more than 1 s after the grapple began.
            if(m_catchTimerEnabled) {
                m_catchTimerProgress += Time.deltaTime;
                if(m_catchTimerProgress > Slap.Weapon.CatchDuration) {
                    PlayAnimation(ANIMATION_NAME_CATCH_THROW, false);
                    m_catchTimerEnabled = false;
                }
            }
        }

        public override void LateRun() {
            base.LateRun();

            // Advances the FX loop and applies it to the body skeleton after base.LateRun, so it
            // is applied after the base late update each frame.
            if(m_fxAnimationState != null) {
                m_fxAnimationState.Update(Time.deltaTime);
                m_fxAnimationState.Apply(Skeleton.Skeleton);
            }
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args) {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Counts one blocking animation, clears the stun flag and any pending catch timer, and
            // plays the startup; the weapon is activated only when that startup completes.
            if(e.Weapon == Slap.Weapon) {
                BlockingAnimationCount += 1;
                m_isStunned = false;
                m_catchTimerEnabled = false;
                this.PlayAnimation(ANIMATION_NAME_CATCH_STARTUP);
            }
        }

        private void OnAttackEndEventHandler(PankapuEventArgs args) {
            AttackEndEvent e = args.Event as AttackEndEvent;
            // Balances the increment from attack start and stops a pending catch timer, so no
            // throw plays after the attack has ended.
            if(e.Weapon == Slap.Weapon) {
                m_catchTimerEnabled = false;
                BlockingAnimationCount -= 1;
            }
        }

        private void OnWeaponDesactivationEventHandler(PankapuEventArgs args) {
            WeaponDesactivationEvent e = args.Event as WeaponDesactivationEvent;
            if(e.Weapon == Slap.Weapon) {
                // The miss animation plays only when the deactivation came with neither a block
                // nor a hit; its end restores the sorting order and ends the attack.
                if(Slap.Weapon.HasBeenBlocked == false && Slap.Weapon.HasHit == false) {
                    PlayAnimation(ANIMATION_NAME_CATCH_FAIL);
                }
            }
        }

        private void OnWeaponGrappleActorStartEventHandler(PankapuEventArgs args) {
            WeaponGrappleActorStartEvent e = args.Event as WeaponGrappleActorStartEvent;
            // Starts the catch timer from zero and lifts the renderer to GrappleSortingOrder,
            // keeping the old order for when the throw ends.
            if(e.Weapon == Slap.Weapon) {
                m_catchTimerEnabled = true;
                m_catchTimerProgress = 0f;
                m_initialSortingOrder = Renderer.sortingOrder;
                Renderer.sortingOrder = GrappleSortingOrder;

                PlayAnimations(s_animationsCatchSuccess);
            }
        }

        /// <summary>
        /// Dizziness from its own weapon, that is a blocked slap, turns the stun on, resets its
        /// timer, spawns stars and plays the blocked sequence; it reports no animation and is not
        /// stopped by an animation end, so it lasts until the destun ends. Any other source plays a
        /// hit animation chosen by m_isStunned and ends with it. Both paths add one blocking
        /// animation, removed in endDizziness.
        /// </summary>
        protected override void startDizziness(DizzinnessStartEvent e, out bool stopDizzinessAtAnimationEnd, out string animation) {
            BlockingAnimationCount += 1;
            if((e.Source == Slap.Weapon) == true) {
                m_isStunned = true;
                m_isStunnedTimerEnabled = true;
                m_isStunnedTimerProgress = 0f;
                stopDizzinessAtAnimationEnd = false;
                animation = string.Empty;
                // Stars are placed at offset (-0.2, 2) from the actor's transform.
                m_stunId = ActorStunStarsManager.Singleton.Spawn(CachedTransform, new Vector3(-0.2f, 2f), "Character", -1, "Character");
                PlayAnimations(s_animationsCatchBlocked);
            } else {
                stopDizzinessAtAnimationEnd = true;
                if(m_isStunned == true) {
                    animation = ANIMATION_NAME_HIT_STUNNED;
                } else {
                    animation = ANIMATION_NAME_HIT_STATIC;
                }
                PlayAnimation(animation, false);
            }
        }

        protected override void endDizziness(DizzinnessEndEvent e) {
            // Only the weapon's own dizziness clears the stun and removes the stars.
            if((e.Source == Slap.Weapon) == true) {
                m_isStunnedTimerEnabled = false;
                m_isStunned = false;
                ActorStunStarsManager.Singleton.Despawn(m_stunId);
            }

            // When another dizziness ends while the stun still holds and the actor is in game, the
            // stunned loop replaces the hit animation.
            if(m_isStunned == true && Slap.IsInGame == true) {
                PlayAnimation(ANIMATION_NAME_STUNNED_LOOP, true);
            }

            BlockingAnimationCount -= 1;
        }

        protected override void startSpawnImpl(SpawnStartEvent e) {
            base.startSpawnImpl(e);

            // Built from the body's skeleton data, so FX_LOOP must exist there; a new state
            // replaces the old one on every spawn.
            m_fxAnimationState = new Spine.AnimationState(Skeleton.state.Data);
            m_fxAnimationState.SetAnimation(0, FX_LOOP, true);

            // Invoked spawn hides the body mesh and shows a spawn effect at SpawnFxPosition; the
            // body reappears and the spawn ends when the effect raises DisplayBody. A from-ground
            // spawn ends when its animation ends.
            if(e.SpawnID == SPAWN_ID_INVOKED) {
                Skeleton.GetComponent<MeshRenderer>().enabled = false;
                m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
                m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
                m_spawnFx.gameObject.SetActive(true);
            } else if(e.SpawnID == SPAWN_ID_FROM_GROUND) {
                PlayAnimation(ANIMATION_NAME_SPAWN, false);
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e) {
            // Unsubscribes before clearing the reference, so this runs once per effect.
            m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
            m_spawnFx = null;
            Skeleton.GetComponent<MeshRenderer>().enabled = true;
            Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e) {
            // Death and from-ground despawns both count a blocking animation and play DEATH, whose
            // end calls EndDespawn; other despawn IDs play nothing here.
            if(e.DespawnID.Equals(DESPAWN_ID_DEATH) == true) {
                BlockingAnimationCount += 1;
                PlayAnimation(DEATH, false);
            } else if(e.DespawnID == DESPAWN_ID_FROM_GROUND) {
                BlockingAnimationCount += 1;
                PlayAnimation(DEATH, false);
            }
        }

        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry) {
            base.onAnimationEndEventHandler(trackEntry);

            string animationName = trackEntry.Animation.Name;
            // Routes animation ends to the actor and weapon: DEATH and spawn finish despawn and
            // spawn, throw and fail end the attack, success hits the grappled actors, and destun
            // ends the stun.
            if(animationName == DEATH) {
                Actor.EndDespawn();
            } else if(animationName == ANIMATION_NAME_SPAWN) {
                Actor.EndSpawn();
            } else if(animationName == ANIMATION_NAME_CATCH_THROW || animationName == ANIMATION_NAME_CATCH_FAIL) {
                Renderer.sortingOrder = m_initialSortingOrder;
                Slap.Weapon.EndAttack(false);
            } else if(animationName == ANIMATION_NAME_CATCH_SUCCESS) {
                Slap.Weapon.HitGrappledActors();
            } else if(animationName == ANIMATION_NAME_DESTUN) {
                Slap.Weapon.EndDizziness();
            } else if(animationName == ANIMATION_NAME_CATCH_STARTUP && trackEntry.IsComplete) {
                Slap.Weapon.Activate(0f);
            }
        }
    }
}
