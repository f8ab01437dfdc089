/*
 * Runs the Tyracine boss fight as a cycle of steps that other components follow through the
 * CurrentStepChanged event and CurrentStep. The end of a cutscene aimed at the boss moves it from
 * Startup to Bump. The bump clip's "Bump" event throws the player and raises BumpCount, and the
 * end of that clip enters Idle, turns on the matching Steps object and, from the second bump on,
 * lowers the life-points minimum. In Idle the boss blocks hits while the Slap is out and an
 * optional gelath sequence runs on a timer. The Slap's death switches to Dizzy and makes the boss
 * hittable, and its life reaching the minimum goes back to Bump.
 */
using UnityEngine;

namespace Pankapu
{
    public class TyracineController : ActorController
    {
        public enum EStep
        {
            Undefined,
            Startup,
            Idle,
            Dizzy,
            Bump,
        }

        public TyracineAnimator Animator;
        public Player Player;
        public Slap Slap;
        public ActorActivator SlapActivator;
        public GameObject[] Steps;
        public string WakeUpDialogID;
        public GameObject LeftWall;

        /// <summary>
        /// Starts at Startup, so the first real change raises CurrentStepChanged.
        /// </summary>
        private EStep m_currentStep = EStep.Startup;

        private TyracineActor m_tyracine;

        /// <summary>
        /// Gelath timer state: SpitGelaths starts it, compute advances it only during Idle, and
        /// Dizzy turns it off.
        /// </summary>
        private bool m_gelathSequenceTimerEnabled;
        private float m_gelathSequenceTimer;
        private float m_gelathSequenceTimerDuration;
        private GameObject m_gelathSequence;

        /// <summary>
        /// Set while a requested Slap despawn is waiting for the Slap to stop attacking and
        /// grappling; compute retries it each frame.
        /// </summary>
        private bool m_despawnSlap;
        private Vector3 m_slapSpawnPosition;

        /// <summary>
        /// While true, hits on the boss are marked blocked; it is true from Awake until Dizzy and
        /// again from Bump.
        /// </summary>
        private bool m_isInvulnerable;

        public event System.EventHandler CurrentStepChanged;

        public Slap SpawnedSlap { get; private set; }
        public int BumpCount { get; private set; }
        public EStep CurrentStep
        {
            get { return m_currentStep; }
            private set
            {
                // The event is raised only on a real change, so assigning the current step again
                // notifies no one.
                var changed = value != m_currentStep;

                m_currentStep = value;

                if (changed && CurrentStepChanged != null)
                    CurrentStepChanged(this, new System.EventArgs());
            }
        }

        protected override void initializeVars()
        {
            m_despawnSlap = false;
        }

        protected override void Awake()
        {
            base.Awake();

            m_tyracine = Target as TyracineActor;

            // The Slap's starting position is kept so every later SpawnSlap places it there again.
            m_slapSpawnPosition = Slap.transform.position;

            m_isInvulnerable = true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Animator = null;
            Player = null;
            Slap = null;
            SlapActivator = null;
            Steps = null;
            LeftWall = null;
            m_tyracine = null;
            m_gelathSequence = null;
            SpawnedSlap = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            Animator.AnimationEvent += OnAnimationEvent;
            Animator.AnimationEnd += OnAnimationEndedEventHandler;

            EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneEnd, EventDispatcher.EPriority.Condition, OnCutSceneEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
            // WeaponHit is handled at Modifier priority, where it can mark a hit as blocked.
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Animator.AnimationEvent -= OnAnimationEvent;
            Animator.AnimationEnd -= OnAnimationEndedEventHandler;

            EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneEnd, EventDispatcher.EPriority.Condition, OnCutSceneEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
        }

        protected override void compute(float deltaTime)
        {
            // A pending Slap despawn is retried each frame until the Slap is free.
            if (m_despawnSlap)
                tryToDespawnSlap();

            // The timer pauses outside Idle and resumes where it was on return.
            if (CurrentStep == EStep.Idle)
            {
                if (m_gelathSequenceTimerEnabled)
                {
                    m_gelathSequenceTimer += deltaTime;

                    // The comparison is strict, so the sequence starts on the first frame the
                    // summed delta time exceeds the duration.
                    if (m_gelathSequenceTimer > m_gelathSequenceTimerDuration)
                    {
                        m_gelathSequence.SetActive(true);
                        m_gelathSequenceTimerEnabled = false;
                    }
                }
            }
        }

        public void SpitGelaths(GameObject sequence)
        {
            Animator.PlaySpitGelath();

            m_gelathSequence = sequence;
            m_gelathSequenceTimerEnabled = true;
            m_gelathSequenceTimer = 0f;
            // The sequence object is activated one second of Idle time after the spit starts.
            m_gelathSequenceTimerDuration = 1f;
        }

        public void SpawnSlap()
        {
            // Only one Slap can be out at a time; a second call while it is tracked does nothing.
            if (SpawnedSlap != null)
                return;

            SlapActivator.gameObject.SetActive(true);
            // The activator spawns the single Slap reference with the "FromGround" spawn ID at the
            // stored position.
            SlapActivator.SpawnID = "FromGround";
            SlapActivator.InstantSpawn = false;
            SlapActivator.Position = m_slapSpawnPosition;
            SlapActivator.ActorsActivated = true;

            SpawnedSlap = Slap;
        }

        public void HideSlap()
        {
            if (SpawnedSlap == null)
                return;

            // The flag keeps the request alive if the Slap is busy now, so compute finishes it
            // later.
            m_despawnSlap = true;
            tryToDespawnSlap();
        }

        private void tryToDespawnSlap()
        {
            // The Slap only leaves through "ToGround" when its weapon is not attacking and holds
            // no grappled actors; clearing SpawnedSlap and the flag together keeps compute from
            // retrying.
            if (!SpawnedSlap.Weapon.IsAttacking && SpawnedSlap.Weapon.GrappledActors.Count == 0)
            {
                SpawnedSlap.StartDespawn("ToGround");
                SpawnedSlap = null;
                m_despawnSlap = false;
            }
        }

        private void OnCutSceneEndEventHandler(PankapuEventArgs args)
        {
            var cutSceneEndEvent = args.Event as CutSceneEndEvent;

            // Ends the Startup step: a cutscene that targets the boss starts the first Bump.
            if (cutSceneEndEvent.TargetedActors.ContainsKey(Target))
                CurrentStep = EStep.Bump;
        }

        private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            var lifePointsChangeEvent = args.Event as LifePointsChangeEvent;

            // Only a Slap that is still tracked as spawned can end the Idle step.
            if (lifePointsChangeEvent.Target.Equals(Slap) && SpawnedSlap != null && SpawnedSlap.IsDead)
            {
                CurrentStep = EStep.Dizzy;
                m_isInvulnerable = false;
                m_gelathSequenceTimerEnabled = false;

                // Steps is indexed like the animator's arrays, BumpCount - 1, so the object for
                // the current bump count is hidden when the Slap dies.
                Steps[BumpCount - 1].SetActive(false);
                SpawnedSlap = null;
                m_despawnSlap = false;
            }

            // A non-zero life value equal to the feature's minimum means the boss has been knocked
            // down to its current floor, which starts the next Bump and blocks hits again.
            if (lifePointsChangeEvent.Target.Equals(m_tyracine) && lifePointsChangeEvent.NewValue != 0 && lifePointsChangeEvent.NewValue == m_tyracine.LifePointsFeature.MinValue)
            {
                CurrentStep = EStep.Bump;
                m_isInvulnerable = true;
            }
        }

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            var weaponHitEvent = args.Event as WeaponHitEvent;

            // Marking the hit blocked here is what the animator and sound manager later read as
            // IsBlocked.
            if (m_isInvulnerable && weaponHitEvent.Target == m_tyracine)
                weaponHitEvent.IsBlocked = true;
        }

        private void OnAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            if (e.Data.Name == "Bump")
            {
                // The bump knocks the player back with a throw and counts the bump in the same
                // event.
                Player.StartThrow(-25f, Mathf.Deg2Rad * 20f, true);
                BumpCount++;
            }
        }

        private void OnAnimationEndedEventHandler(Spine.TrackEntry trackEntry)
        {
            var name = trackEntry.Animation.Name;

            if (name == "OK_Stun to Static_1" || name == "OK_Stun to Static_2" || name == "OK_Stun to Static_3")
            {
                // The first bump ends with BumpCount 1 and skips this, so the floor is first
                // lowered after the second bump.
                if (BumpCount > 1)
                {
                    var lifePointsChange = new FeatureMinValueChangeAction(m_tyracine);
                    lifePointsChange.FeatureType = EFeatureType.LifePoints;
                    // The modifier is minus a third of the maximum, with integer division: a
                    // maximum of 300 gives -100 added.
                    lifePointsChange.Modifier = -m_tyracine.LifePointsFeature.MaxValue / 3;
                    lifePointsChange.Operation = EOperationType.Add;
                    lifePointsChange.Start();
                }

                CurrentStep = EStep.Idle;
                // The Steps object turned on matches the new count: after the second bump,
                // Steps[1].
                Steps[BumpCount - 1].SetActive(true);
            }
        }
    }
}
