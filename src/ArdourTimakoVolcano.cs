/*
 * Volcano object that loops an idle animation and waits for its gravity element to land. On
 * landing it calls Use once to throw volcano projectiles with a random angle and power. When the
 * attack ends it plays "Explosion", and when that completes it clears its ground link and
 * deactivates. The GroundChange listener is added in OnEnable and removed once, either after
 * landing or on disable. m_hasGroundListener stops it being removed twice. Disabling also ends the
 * attack.
 */
using FMODUnity;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
    public class ArdourTimakoVolcano : ThrowingWeapon
    {
        #region Fields
        public float MinPower = 5f;
        public float MaxPower = 10f;

        public float MinAngle = 30f;
        public float MaxAngle = 60f;

        public SkeletonAnimation Body;
        public GravityGameElement GravityGameElement;
        public StudioEventEmitter AttackEmitter;

        private bool m_hasGroundListener;
        #endregion

        #region MonoBehaviourMessages
        protected override void OnEnable()
        {
            base.OnEnable();

            // Also called from Start, because Body.state can still be null here. startLoop does
            // nothing while it is.
            startLoop();

            m_hasGroundListener = true;

            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroudChangeEventHandler);
        }
        protected override void Start()
        {
            base.Start();

            startLoop();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Body = null;
            GravityGameElement = null;
            AttackEmitter = null;
        }
        #endregion

        #region PanakapuElementMessages
        protected override void OnDisable()
        {
            base.OnDisable();

            removeGroundListener();

            EndAttack(false);
        }

        #region Methods
        private void startLoop()
        {
            if (Body.state != null)
            {
                Body.state.SetAnimation(0, "Loop", true);
            }
        }
        #endregion

        #endregion

        #region ThrowingWeaponMessages
        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            AttackEmitter.Play();

            ArdourTimakoVolcanoProjectile volcanoInstance = projectile as ArdourTimakoVolcanoProjectile;

            // Spawns one unit against the gravity direction, so the projectile starts above the
            // volcano in its own gravity frame.
            volcanoInstance.Position = Position - (Vector3)GravityGameElement.GravityDirection * 1f;
            volcanoInstance.CopyBehaviour(GravityGameElement.GravityBehaviour);

            float angleRadian = Random.Range(MinAngle, MaxAngle) * Mathf.Deg2Rad;
            // A random sign picks left or right. Mathf.Sign returns 1 for zero, so a roll of
            // exactly 0 goes right.
            float power = Random.Range(MinPower, MaxPower) * Mathf.Sign(Random.Range(-1f, 1f));
            // Example: 45 degrees with power -7 gives about (-4.95, 4.95). Abs keeps the vertical
            // part upward.
            volcanoInstance.LocalVelocity = new Vector2(Mathf.Cos(angleRadian) * power, Mathf.Sin(angleRadian) * Mathf.Abs(power));
        }
        #endregion

        #region WeaponMessages
        protected override void onAttackEndImpl()
        {
            base.onAttackEndImpl();

            Body.state.SetAnimation(0, "Explosion", false);
            // The handler removes itself on the first completion it receives.
            Body.state.Complete += onAnimationCompleteEventHandler;;
        }
        #endregion

        #region Spine.AnimationState.TrackEntryDelegate
        private void onAnimationCompleteEventHandler(TrackEntry trackEntry)
        {
            Body.state.Complete -= onAnimationCompleteEventHandler;

            GravityGameElement.ClearGround();

            // Clears the ground link before deactivating so the object comes back without a stale
            // ground.
            gameObject.SetActive(false);
        }
        #endregion

        #region Callbacks
        private void onGroudChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent evt = args.Event as GroundChangeEvent;

            // Reacts only to this volcano's own element, and only when it ends up grounded.
            if ((GravityGameElement.Equals(evt.Target) == true) && (GravityGameElement.IsGrounded == true))
            {
                Use();

                // Removed after the first landing so later ground changes do not trigger more
                // throws.
                removeGroundListener();
            }
        }
        private void removeGroundListener()
        {
            if (m_hasGroundListener == true)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroudChangeEventHandler);

                m_hasGroundListener = false;
            }
        }
        #endregion
    }
}
