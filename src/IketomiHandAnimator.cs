/*
 * Drives a hand's Spine animations from attack events, outside calls and short timers stepped in
 * Run. Attack start events for the meteor thrower and the laser play a warning, then the attack
 * sequence 0.2 seconds later, while stomps follow calls from PlayStompWarning through
 * PlayStompEnd. BlockingAnimationCount goes up when a blocking sequence starts and down when it
 * finishes, through an attack end event, an animation end or the death effect ending. On spawn,
 * Run eases the hand from its start distance to SpawnDistance from the gravity circle's centre. On
 * death, the death animation and then the DeathFX sequence play before the despawn ends.
 */
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
    public class IketomiHandAnimator : DizzyActorAnimator
    {
        /// <summary>
        /// Receives the per-frame local velocity that moves the hand during spawn.
        /// </summary>
        public GravityActorMovementBehaviour Behaviour;
        /// <summary>
        /// Supplies the centre and gravity direction that the spawn motion is measured from.
        /// </summary>
        public CircleGravityBehaviour CircleGravityBehaviour;

        public const string METEOR_WARNING_STARTUP_ANIMATION = "OK_meteorThrow_01_warningStartup";
        public const string METEOR_WARNING_LOOP_ANIMATION = "OK_meteorThrow_02_warningLoop";
        public const string METEOR_STARTUP_ANIMATION = "OK_meteorThrow_03_meteorStartup";
        public const string METEOR_LOOP_ANIMATION = "OK_meteorThrow_04_meteorLoop";
        public const string METEOR_END_ANIMATION = "OK_meteorThrow_05_meteorEnd";

        public const string STOMP_WARNING_STARTUP_ANIMATION = "OK_stomp_01_warningStartup";
        public const string STOMP_WARNING_LOOP_ANIMATION = "OK_stomp_02_warningLoop";
        public const string STOMP_CHARGE_SMEAR_ANIMATION = "OK_stomp_03_chargeSmear";
        public const string STOMP_CHARGE_ANIMATION = "OK_stomp_04_charge";
        public const string STOMP_END_ANIMATION = "OK_stomp_05_end";

        public const string LASER_WARNING_STARTUP_ANIMATION = "OK_laser_01_warningStartup";
        public const string LASER_WARNING_LOOP_ANIMATION = "OK_laser_02_warningLoop";
        public const string LASER_RAY_STARTUP_ANIMATION = "OK_laser_03_rayStartup";
        public const string LASER_RAY_LOOP_ANIMATION = "OK_laser_04_rayLoop";
        public const string LASER_RAY_END_ANIMATION = "OK_laser_05_rayEnd";

        [Header("FXs")]
        public GameObject StompFX;
        public GameObjectSequencer DeathFX;

        private IketomiHand m_actor;

        /// <summary>
        /// Each delay below has an enabled flag, a timer advanced by Run, and a duration after
        /// which the next animations play and the flag clears.
        /// </summary>
        private bool m_smearTimerEnabled;
        private float m_smearTimer;
        private float m_smearTimerDuration;

        private bool m_laserWarningEnabled;
        private float m_laserWarningTimer;
        private float m_laserWarningDuration;

        private bool m_meteorWarningEnabled;
        private float m_meteorWarningTimer;
        private float m_meteorWarningDuration;

        [Header("Spawn")]
        public float SpawnDistance = 14;
        public float SpawnDuration = 2;
        private bool m_spawnEnabled;
        private float m_spawnTimer;
        /// <summary>
        /// Distance to the circle centre when spawn began; the easing runs from it towards
        /// SpawnDistance over SpawnDuration seconds.
        /// </summary>
        private float m_spawnStartDistance;

        /// <summary>
        /// A startup entry that plays once, followed by a looping entry.
        /// </summary>
        private ActorAnimator.AnimationInfo[] m_meteorWarningAnimations = new ActorAnimator.AnimationInfo[2]
        {
            new ActorAnimator.AnimationInfo(METEOR_WARNING_STARTUP_ANIMATION, false, 0, 0),
            new ActorAnimator.AnimationInfo(METEOR_WARNING_LOOP_ANIMATION, true, 0, 0),
        };

        /// <summary>
        /// Both entries play once; the end of METEOR_END_ANIMATION is what ends the meteor attack.
        /// </summary>
        private ActorAnimator.AnimationInfo[] m_meteorAnimations = new ActorAnimator.AnimationInfo[2]
        {
            new ActorAnimator.AnimationInfo(METEOR_STARTUP_ANIMATION, false, 0, 0),
            new ActorAnimator.AnimationInfo(METEOR_END_ANIMATION, false, 0, 0),
        };

        private ActorAnimator.AnimationInfo[] m_laserWarningAnimations = new ActorAnimator.AnimationInfo[2]
        {
            new ActorAnimator.AnimationInfo(LASER_WARNING_STARTUP_ANIMATION, false, 0, 0),
            new ActorAnimator.AnimationInfo(LASER_WARNING_LOOP_ANIMATION, true, 0, 0),
        };

        private ActorAnimator.AnimationInfo[] m_laserRayStartupAnimations = new ActorAnimator.AnimationInfo[2]
        {
            new ActorAnimator.AnimationInfo(LASER_RAY_STARTUP_ANIMATION, false, 0, 0),
            new ActorAnimator.AnimationInfo(LASER_RAY_LOOP_ANIMATION, true, 0, 0),
        };

        private ActorAnimator.AnimationInfo[] m_stompSmearAnimations = new ActorAnimator.AnimationInfo[2]
        {
            new ActorAnimator.AnimationInfo(STOMP_CHARGE_SMEAR_ANIMATION, true, 0, 0),
            new ActorAnimator.AnimationInfo(STOMP_CHARGE_ANIMATION, true, 0, 0.05f),
        };

        protected override void Awake()
        {
            base.Awake();

            m_actor = Actor as IketomiHand;
            // The first skeleton is the one this animator drives.
            Skeleton = Skeletons[0];
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Behaviour = null;
            CircleGravityBehaviour = null;
            StompFX = null;
            DeathFX = null;
            m_actor = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
        }

        public override void Run()
        {
            base.Run();

            if (m_smearTimerEnabled)
            {
                m_smearTimer += Time.deltaTime;

                // 0.08 seconds after PlayStompCharge, the smear and charge animations take over
                // from the warning loop.
                if (m_smearTimer > m_smearTimerDuration)
                {
                    m_smearTimerEnabled = false;
                    PlayAnimations(m_stompSmearAnimations);
                }
            }

            if (m_laserWarningEnabled)
            {
                m_laserWarningTimer += Time.deltaTime;

                if (m_laserWarningTimer > m_laserWarningDuration)
                {
                    m_laserWarningEnabled = false;
                    PlayAnimations(m_laserRayStartupAnimations);
                }
            }

            if (m_meteorWarningEnabled)
            {
                m_meteorWarningTimer += Time.deltaTime;

                if (m_meteorWarningTimer > m_meteorWarningDuration)
                {
                    m_meteorWarningEnabled = false;
                    PlayAnimations(m_meteorAnimations);
                }
            }

            if (m_spawnEnabled)
            {
                m_spawnTimer += Time.deltaTime;

                var animationProgress = Math.EaseOutCubic(m_spawnTimer, 0, 1, SpawnDuration, true);
                var distance = Vector3.Distance(Position, CircleGravityBehaviour.CircleColliderTransform.position);

                // Finishes once within 0.01 of SpawnDistance or closer, snapping the hand to
                // exactly SpawnDistance along its current direction from the centre. A hand that
                // starts closer than SpawnDistance finishes on the first frame and is pushed out
                // to it.
                if (distance - SpawnDistance < 0.01f)
                {
                    m_spawnEnabled = false;
                    Behaviour.LocalVelocity = Vector2.zero;

                    var dir = (Position - CircleGravityBehaviour.CircleColliderTransform.position).normalized;
                    Position = CircleGravityBehaviour.CircleColliderTransform.position + dir * SpawnDistance;
                    Actor.EndSpawn();
                }
                else
                {
                    // Eases down from the start distance by the gap: start 20, SpawnDistance 14
                    // and progress 0.5 give 20 - 6 * 0.5 = 17.
                    var targetDistance = m_spawnStartDistance - Mathf.Abs(m_spawnStartDistance - SpawnDistance) * animationProgress;
                    var targetPos = CircleGravityBehaviour.CircleColliderTransform.position - (Vector3)CircleGravityBehaviour.GravityDirection * targetDistance;
                    var velocity = Vector3.Distance(targetPos, Position);

                    // The remaining gap divided by the frame time gives a speed that would close
                    // it in one more frame of the same length, applied along local -y.
                    Behaviour.LocalVelocity = new Vector2(0, -velocity) / Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Clears the pending delays; the spawn motion keeps its own flag.
        /// </summary>
        protected override void initializeVars()
        {
            m_smearTimerEnabled = false;

            m_laserWarningEnabled = false;

            m_meteorWarningEnabled = false;
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            PlayAnimation(IdleAnimation, true, 0, 0);
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Clears all tracks and shows the mesh again, because the death sequence hides it.
            Skeleton.state.ClearTracks();

            Skeleton.GetComponent<MeshRenderer>().enabled = true;

            m_spawnEnabled = true;
            m_spawnTimer = 0;
            m_spawnStartDistance = Vector3.Distance(CircleGravityBehaviour.CircleColliderTransform.position, Position);
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            m_smearTimerEnabled = false;
            m_laserWarningEnabled = false;
            m_meteorWarningEnabled = false;

            // On death, fades the tint from transparent to white and takes a blocking count that
            // onDeathFXEndEventHandler releases; the end of DEATH starts DeathFX.
            if (e.DespawnID == DESPAWN_ID_DEATH)
            {
                TweenTint(new Color(1, 1, 1, 0), Color.white, 0.5f, Math.EEasingType.Linear, 1, false, Math.EEasingType.Linear, 0);

                BlockingAnimationCount++;
                PlayAnimation(DEATH, false, 0, 0);
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            var startEvent = args.Event as AttackStartEvent;

            // The meteor attack holds one blocking count until its attack end event arrives.
            if (startEvent.Weapon == m_actor.MeteorThrower)
            {
                BlockingAnimationCount++;
                PlayAnimations(m_meteorWarningAnimations);
                m_meteorWarningEnabled = true;
                m_meteorWarningTimer = 0;
                m_meteorWarningDuration = 0.2f;
            }
            else if (startEvent.Weapon == m_actor.CircleProjectileLaser)
            {
                // The laser holds one blocking count until LASER_RAY_END_ANIMATION finishes, and
                // that animation is played on attack end only while the hand is alive.
                BlockingAnimationCount++;
                PlayAnimations(m_laserWarningAnimations);
                m_laserWarningEnabled = true;
                m_laserWarningTimer = 0;
                m_laserWarningDuration = 0.2f;
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            var endEvent = args.Event as AttackEndEvent;

            if (endEvent.Weapon == m_actor.MeteorThrower)
            {
                BlockingAnimationCount--;
            }
            else if (endEvent.Weapon == m_actor.CircleProjectileLaser)
            {
                if (!m_actor.IsDead)
                {
                    PlayAnimation(LASER_RAY_END_ANIMATION, false, 0, 0);
                }
            }
        }

        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            var endingAnimationName = trackEntry.Animation.Name;

            if (endingAnimationName == STOMP_END_ANIMATION)
            {
                BlockingAnimationCount--;
            }
            else if (endingAnimationName == METEOR_END_ANIMATION)
            {
                // The meteor attack ends only after its whole startup and end sequence has played.
                m_actor.MeteorThrower.EndAttack();
            }
            else if (endingAnimationName == IketomiHandAnimator.LASER_RAY_END_ANIMATION)
            {
                BlockingAnimationCount--;
            }
            else if (endingAnimationName == DEATH)
            {
                // When its last item appears, DeathFX hides the hand; when it ends, it releases
                // the death blocking count and ends the despawn.
                DeathFX.LastItemActivated += onDeathFXLastItemActivatedEventHandler;
                DeathFX.End += onDeathFXEndEventHandler;
                DeathFX.gameObject.SetActive(true);
            }
        }

        private void onDeathFXLastItemActivatedEventHandler(object sender, System.EventArgs e)
        {
            // Fades to transparent almost at once and disables the mesh, so the hand vanishes as
            // the last effect item appears.
            TweenTint(Skeleton.Tint, new Color(1, 1, 1, 0), 0.01f, Math.EEasingType.Linear, 0, false, Math.EEasingType.Linear, 0);
            Skeleton.GetComponent<MeshRenderer>().enabled = false;
        }

        private void onDeathFXEndEventHandler(object sender, System.EventArgs e)
        {
            // Unsubscribes first so the next death's subscription does not stack on this one.
            DeathFX.End -= onDeathFXEndEventHandler;

            BlockingAnimationCount--;
            Actor.EndDespawn();
        }

        /// <summary>
        /// Takes one blocking count that is released when STOMP_END_ANIMATION finishes; the warning
        /// loop is queued after the startup.
        /// </summary>
        public void PlayStompWarning()
        {
            BlockingAnimationCount++;
            PlayAnimation(STOMP_WARNING_STARTUP_ANIMATION, false, 0, 0);
            AddAnimation(STOMP_WARNING_LOOP_ANIMATION, true, 0, 0);
        }

        /// <summary>
        /// noWarning jumps straight to the warning loop, and incrementBlockingAnimation takes the
        /// count PlayStompWarning would otherwise have taken. Either way, the smear starts 0.08
        /// seconds later.
        /// </summary>
        public void PlayStompCharge(bool noWarning, bool incrementBlockingAnimation = false)
        {
            if (noWarning)
            {
                PlayAnimation(STOMP_WARNING_LOOP_ANIMATION, true, 0, 0);
            }

            if (incrementBlockingAnimation)
            {
                BlockingAnimationCount++;
            }

            m_smearTimerEnabled = true;
            m_smearTimer = 0;
            m_smearTimerDuration = 0.08f;
        }

        public void PlayStompGroundHit()
        {
            StompFX.SetActive(true);
        }

        /// <summary>
        /// Cancels a pending smear so it cannot replace the end animation, whose finish releases
        /// the stomp's blocking count.
        /// </summary>
        public void PlayStompEnd()
        {
            m_smearTimerEnabled = false;
            PlayAnimation(STOMP_END_ANIMATION, false, 0, 0);
        }
    }
}
