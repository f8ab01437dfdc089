/*
 * A Worm enemy that can be damaged only while out of the ground, and only through its head
 * collider. HidedInGround switches the weapon and body hit colliders and raises
 * HidedInGroundChanged, which WormAnimator uses for its hide and emerge animations. Dispatcher
 * handlers cancel life changes while the worm is hidden, mark hits blocked when it is hidden or
 * the head is missed, and turn off push-back on dizziness. When a despawn starts after a kill by
 * the main character, the DeathVar counter goes up by one.
 */
namespace Pankapu
{
    public class Worm : MovableActor
    {
        // Public Vars

        public ActorCollider HeadWeaponHitCollider;

        [UnityEngine.Header("Worm")]
        public int LifePoints = 100;
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;

        public HittingWeapon Weapon;

        // Private Vars
        private System.EventArgs m_eventArgs = new System.EventArgs();
        
        // Properties
        public override EActorType ActorType { get { return EActorType.Enemy; } }
        public override EActorID ActorID { get { return EActorID.Worm; } }

        private bool m_hidedInGround;
        public bool HidedInGround
        {
            get { return this.m_hidedInGround; }
            set
            {
                // Assigning the current value does nothing, so listeners hear only real changes.
                // Both collider groups are on exactly when the worm is above ground.
                if (this.m_hidedInGround == value)
                    return;

                this.m_hidedInGround = value;
                this.WeaponHitCollidersActive = this.BodyHitCollidersActive = !this.HidedInGround;

                if (this.HidedInGroundChanged != null)
                    this.HidedInGroundChanged(this, this.m_eventArgs);
            }
        }

        public LifePointsFeature LifePointsFeature { get; protected set; }
        public override bool IsDead
        {
            get { return this.LifePointsFeature.Value <= 0; }
        }

        // Overidden Methods
        protected override void Awake()
        {
            base.Awake();
            this.LifePointsFeature = new LifePointsFeature(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.HeadWeaponHitCollider = null;
            this.Weapon = null;

            this.LifePointsFeature.Uninitialize();
            this.LifePointsFeature = null;
        }
        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(
                EEventType.DizzinessStart,
                EventDispatcher.EPriority.Invulnerability,
                this.onDizzinessStartEventHandler
            );

            EventDispatcher.Singleton.addEventHandler(
                EEventType.LifePointsChange,
                EventDispatcher.EPriority.Validator,
                this.onLifePointsChangeEventHandler
            );

            EventDispatcher.Singleton.addEventHandler(
                EEventType.WeaponHit,
                EventDispatcher.EPriority.Modifier,
                this.onWeaponHitEventHandler
            );
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.DizzinessStart,
                EventDispatcher.EPriority.Invulnerability,
                this.onDizzinessStartEventHandler
            );

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.LifePointsChange,
                EventDispatcher.EPriority.Validator,
                this.onLifePointsChangeEventHandler
            );

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.WeaponHit,
                EventDispatcher.EPriority.Modifier,
                this.onWeaponHitEventHandler
            );
        }

        protected override void Initialize()
        {
            // The field is written directly, so the worm starts hidden with its colliders off and
            // HidedInGroundChanged is not raised.
            this.m_hidedInGround = true;
            this.WeaponHitCollidersActive = this.BodyHitCollidersActive = false;

            this.LifePointsFeature.Initialize(this.LifePoints, int.MinValue, this.LifePoints);
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            // Life tracking is torn down when the despawn starts, and OnDestroy calls Uninitialize
            // again.
            this.LifePointsFeature.Uninitialize();
            
            // The kill counts only when IsDeadSource is the main character; a null source is
            // skipped.
            if (this.IsDeadSource != null && this.IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
            {
                GameDataVarIncrementIntAction action = new GameDataVarIncrementIntAction(this.DeathVar, 1);
                action.Start();
            }
        }

        // Events
        public event System.EventHandler HidedInGroundChanged;

        private void onDizzinessStartEventHandler(PankapuEventArgs args)
        {
            DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;

            // Dizziness on this worm never pushes it back.
            if (e.Actor == this)
                e.CausePushBack = false;
        }

        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;

            // At Validator priority this cancels every life change on the worm while it is hidden,
            // whatever its sign.
            if (this.Equals(e.Target) && this.HidedInGround)
                e.IsCancelled = true;
        }

        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;

            if (e.Target == this)
            {
                // A hit is blocked while the worm is hidden or when it lands on any collider other
                // than HeadWeaponHitCollider. Only head hits while the worm is above ground stay
                // unblocked.
                if (this.HidedInGround || e.ActorCollider != this.HeadWeaponHitCollider)
                    e.IsBlocked = true;
            }
        }
    }
}
