/*
 * Runs the lava fish's cycle. While the fish is neither dead nor in the game, a timer counts up,
 * and every SpawnInterval seconds an instant spawn action puts the fish back at the controller's
 * position. When that spawn ends, the fish jumps toward TargetPosition. At the top of the jump it
 * faces the enemy target and uses its weapon, but only if its body is visible to the main camera.
 * compute restarts movement whenever the fish is not moving and no attack is in progress.
 */
using Boomlagoon.JSON;
using System;
using UnityEngine;

namespace Pankapu
{
    public class LavaFishController : ActorController
    {
        #region PUBLIC_FIELDS
        public float SpawnInterval = 3.0f;
        public Vector3 TargetPosition = Vector3.up * 3.0f;

        public RendererVisibility BodyVisibility;
        #endregion

        #region PRIVATE_FIELDS

        private float m_spawnTimer;

        private SpawnAction m_spawnAction;
        #endregion

        #region PROTECTED_FIELDS
        #endregion

        #region PROPERTIES
        public JumpActorBehaviour Behaviour;
        private LavaFish m_actor;
        #endregion

        #region CONSTRUCTORS
        #endregion

        #region UNITY_CALLBACKS

        protected override void Awake()
        {
            base.Awake();

            m_actor = Target as LavaFish;
            
            // A single SpawnAction is reused for every respawn. Its Position is captured here
            // once, so moving the controller later does not change the spawn point.
            m_spawnAction = new SpawnAction();
            m_spawnAction.InstantSpawn = true;
            m_spawnAction.Target = Target;
            m_spawnAction.WarpToGround = false;
            m_spawnAction.Position = Position;

            // TopReached fires at the top of the jump, which is when the fish attacks.
            Behaviour.TopReached += onBehaviourMidReachedEventHandler;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            BodyVisibility = null;

            m_spawnAction = null;

            if (Behaviour)
                Behaviour.TopReached -= onBehaviourMidReachedEventHandler;
            
            Behaviour = null;

            m_actor = null;
        }
        #endregion

        #region EVENT_HANDLERS
        private void onSpawnEndEventHandler(PankapuEventArgs args)
        {
            var spawnEndEvent = args.Event as SpawnEndEvent;

            if(spawnEndEvent.Target == Target)
                m_actor.StartJump(TargetPosition, 0.0f);
        }

        private void onBehaviourMidReachedEventHandler(object sender, EventArgs e)
        {
            // A fish its body not visible to the main camera never fires.
            if(BodyVisibility.IsVisibleByMainCamera)
            {
                LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center.x > Position.x;
                m_actor.Weapon.Use();
            }
        }
        #endregion

        #region PRIVATE_METHODS
        #endregion

        #region PUBLIC_METHODS
        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onSpawnEndEventHandler));
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onSpawnEndEventHandler));
        }
        protected override void initializeVars()
        {
            m_spawnTimer = 0.0f;
        }

        protected override void compute(float deltaTime)
        {
            // Movement is held while an attack is running and restarts once it ends.
            if (!m_actor.IsMoving && !m_actor.Weapon.IsAttacking)
                m_actor.StartMovement();
        }

        public override void Run()
        {
            base.Run();

            // The timer runs only while the fish is out of the game. Once dead, the fish is never
            // respawned. With a SpawnInterval of 3, a spawn happens on the first frame after 3 s
            // have built up.
            if(!Target.IsDead && !Target.IsInGame)
            {
                // Uses Time.deltaTime directly, because Run receives no delta time.
                m_spawnTimer += Time.deltaTime;

                if(m_spawnTimer > SpawnInterval)
                {
                    m_spawnTimer = 0.0f;
                    m_spawnAction.Start();
                }
            }
        }
        #endregion
    }
}
