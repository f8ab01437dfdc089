/*
 * Enemy actor with life points that shrugs off most damage. It cancels life-point losses and
 * blocks weapon hits unless they land on its head collider, with exceptions for attack hits,
 * freezing, lethal zones that have a hit position collider and one projectile weapon. On
 * initialization it snaps to its linked ground. When it despawns dead after being killed by the
 * main character, it increments a game-data counter.
 */
namespace Pankapu
{
    public class Kardigan : Actor
    {
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;

        public int LifePoints = 100;

        public LinkedToGround LinkedToGround;

        /// <summary>
        /// Collider treated as the vulnerable spot by both handlers below.
        /// </summary>
        public UnityEngine.Collider2D HeadWeaponHit;

        public AbstractWeapon Weapon;

        public override EActorType ActorType
        {
            get
            {
                return EActorType.Enemy;
            }
        }

        public override EActorID ActorID
        {
            get
            {
                return EActorID.Kardigan;
            }
        }

        public LifePointsFeature LifePointsFeature
        {
            get;
            protected set;
        }

        public override bool IsDead
        {
            get
            {
                // Any value at or below 0 counts as dead, so overkill damage is still death.
                return (this.LifePointsFeature.Value <= 0);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            this.LifePointsFeature = new LifePointsFeature(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.LinkedToGround = null;
            this.HeadWeaponHit = null; 
            this.Weapon = null;

            this.LifePointsFeature.Uninitialize();
            this.LifePointsFeature = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Invulnerability, this.onLifePointsChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, this.onWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Invulnerability, this.onLifePointsChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, this.onWeaponHitEventHandler);
        }

        protected override void Initialize()
        {
            this.LifePointsFeature.Initialize(this.LifePoints, int.MinValue, this.LifePoints);

            // Unity object checks: both the link and its ground must exist.
            if (this.LinkedToGround && this.LinkedToGround.Ground)
            {
                // Places the actor at the ground's position plus the offset before registering the
                // ground.
                this.Position = this.LinkedToGround.Ground.transform.position + this.LinkedToGround.InitialPositionOffset;
                this.SetGround(this.LinkedToGround.Ground, null, 0, UnityEngine.Vector2.zero, false);
            }
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);

            if(this.IsDead)
            {
                this.LifePointsFeature.Uninitialize();

                // Rewarded only when the killer is the main character; a null source is skipped.
                if(this.IsDeadSource != null && this.IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    GameDataVarIncrementIntAction action = new GameDataVarIncrementIntAction(this.DeathVar, 1);
                    action.Start();
                }
            }
        }

        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;

            // Cancels only a loss of life on this actor that is not an attack hit, happens while
            // not freezing and is not on the head collider. Attack hits, gains and head hits go
            // through.
            if (this.Equals(e.Target) && !this.IsFreezing && e.Reason != EFeatureChangeReason.AttackHit && e.Modifier < 0f
                && e.TargetCollider != this.HeadWeaponHit)
            {
                // A lethal zone with HitPositionCollider set still applies its damage.
                if(e.Reason == EFeatureChangeReason.LethalZone)
                {
                    LethalZone lethalZone = e.Source as LethalZone;

                    if (lethalZone && lethalZone.HitPositionCollider)
                        return;
                }

                e.IsCancelled = true;
            }
        }

        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;

            // Every hit on this actor is blocked unless it is freezing, the weapon is
            // FaithSpecialGroundWeaponProjectile, or the weapon collider touches the head.
            if(e.Target == this && !this.IsFreezing && e.Weapon.WeaponID != EWeaponID.FaithSpecialGroundWeaponProjectile)
            {
                // A hit without a weapon collider cannot reach the head test and is blocked.
                if (!e.WeaponCollider || !e.WeaponCollider.Collider.IsTouching(this.HeadWeaponHit))
                    e.IsBlocked = true;
            }
        }
    }
}
