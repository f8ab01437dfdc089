/*
 * Enemy actor with life points that stands linked to a moving ground and carries a blocking ground
 * collider. That collider is switched on at the end of each of its spawns and off when a despawn
 * starts. An invoked spawn first pushes the player out of the collider's area. A death whose
 * source is the main character increments a game data variable.
 */
using UnityEngine;

namespace Pankapu {
    public class Soush : Actor {
        public override EActorType ActorType {
            get { return EActorType.Enemy; }
        }

        public override EActorID ActorID {
            get { return EActorID.Soush; }
        }

        public LifePointsFeature LifePointsFeature {
            get;
            protected set;
        }

        public override bool IsDead {
            // Dead at zero life or below.
            get { return LifePointsFeature.Value <= 0; }
        }

        public override Vector3 Position {
            get {
                return base.Position;
            }

            set {
                // The delta is taken from the old position and checked by the blocking ground
                // before the base position changes.
                var delta = value - Position;

                BlockingColliderGroundComponent.checkMovement(delta);

                base.Position = value;
            }
        }

        /// <summary>
        /// Name of an int game data variable that gains 1 for each death caused by the main
        /// character.
        /// </summary>
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        public SoushThrowingWeapon Weapon;
        public MovingGround BlockingColliderGroundComponent;
        public GameObject LinkedToGround;

        public int LifePoints = 100;
        public LayerMask PositionLayer;

        protected override void Awake() {
            base.Awake();
            LifePointsFeature = new LifePointsFeature(this);
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            Weapon = null;
            BlockingColliderGroundComponent = null;
            LinkedToGround = null;
            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }

        protected override void OnEnable() {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
        }

        protected override void OnDisable() {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
        }

        protected override void Initialize() {
            // Life is set up from LifePoints on each Initialize, and the actor is linked to
            // LinkedToGround.
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
            SetGround(LinkedToGround, null, 0, Vector2.zero);
        }

        private void onSpawnEndEventHandler(PankapuEventArgs args) {
            SpawnEndEvent e = args.Event as SpawnEndEvent;
            if(e.Target == this) {
                if(e.SpawnID == "Invoked") {
                    // The collider is briefly switched on because a disabled collider reports
                    // empty bounds; it is switched off again before the overlap test.
                    BoxCollider2D overlapCollider = BlockingColliderGroundComponent.GetComponent<BoxCollider2D>();
                    BlockingColliderGroundComponent.gameObject.SetActive(true);
                    Bounds colliderBounds = overlapCollider.bounds;
                    BlockingColliderGroundComponent.gameObject.SetActive(false);

                    // Gathers colliders on PositionLayer within the blocking collider's area.
                    Collider2D[] colliders = Physics2D.OverlapAreaAll(colliderBounds.min, colliderBounds.max, PositionLayer);

                    foreach(var collider in colliders) {
                        Player player;
                        if(Pankapu.Helper.ColliderUtils.TryGetPositionCollider<Player>(collider, out player) == true) {

                            GravityActorMovementBehaviour behaviour = player.Behaviour as GravityActorMovementBehaviour;

                            // The first player found is pushed by the collider's width toward its
                            // own side: a block centred at 3.0 and 1.5 wide moves a player centred
                            // at 3.2 right by 1.5.
                            if(collider.bounds.center.x > colliderBounds.center.x) {
                                behaviour.GravityBehaviour.Move(Vector2.right * colliderBounds.size.x, 0f, false, false);
                            } else {
                                behaviour.GravityBehaviour.Move(Vector2.left * colliderBounds.size.x, 0f, false, false);
                            }

                            break;
                        }
                    }

                }
                // Runs after every spawn end of this actor, invoked or not.
                BlockingColliderGroundComponent.gameObject.SetActive(true);
            }
        }

        protected override void despawnStartImpl(DespawnStartEvent e) {
            base.despawnStartImpl(e);
            // Switched off so the blocking ground is inactive during the despawn.
            BlockingColliderGroundComponent.gameObject.SetActive(false);
        }

        protected override void despawnEndImpl(DespawnEndEvent e) {
            base.despawnEndImpl(e);
            if(IsDead == true) {
                LifePointsFeature.Uninitialize();
                // Only deaths whose source is the main character increment DeathVar.
                if(IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter)) {
                    GameDataVarIncrementIntAction incrementAction = new GameDataVarIncrementIntAction(DeathVar, 1);
                    incrementAction.Start();
                }
            }
        }
    }
}
