/*
 * Defines the Jawlath enemy actor: its type and ID, plus the weapon, weapon collider and death
 * flame that its animator and controller use. Life points are held in a LifePointsFeature created
 * in Awake and filled in Initialize. The weapon collider follows the component's enabled state.
 * When a despawn ends with life at or below zero, the feature is released, and a death caused by
 * the main character adds one to the game data counter named by DeathVar.
 */
using UnityEngine;

namespace Pankapu
{
    public class Jawlath : MovableActor
    {
        public int LifePoints = 100;

        public HittingWeapon Weapon;

        public WeaponCollider WeaponCollider;

        public GameObjectGeneratorV2 DeathFlame;

        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;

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
                return EActorID.Jawlath;
            }
        }

        public LifePointsFeature LifePointsFeature { get; protected set; }

        public override bool IsDead
        {
            get
            {
                // Any non-positive value counts as dead, not only exactly zero.
                return LifePointsFeature.Value <= 0;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            LifePointsFeature = new LifePointsFeature(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Keeps the hit collider in step with the actor, so a disabled Jawlath has no active
            // weapon collider.
            WeaponCollider.Collider.enabled = true;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            WeaponCollider.Collider.enabled = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Weapon = null;
            WeaponCollider = null;
            DeathFlame = null;
            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }

        protected override void Initialize()
        {
            // Refills life to LifePoints on every initialization; the other bounds passed are
            // int.MinValue and LifePoints.
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
        }

        public void SpawnFlame()
        {
            // Activating the flame's object starts it. The animator's playDeath calls this and
            // then waits for the flame's Disabled event to play the fade.
            DeathFlame.gameObject.SetActive(true);
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);
            if (IsDead)
            {
                LifePointsFeature.Uninitialize();
                // Only kills credited to the main character count toward DeathVar.
                if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    new GameDataVarIncrementIntAction(DeathVar, 1).Start();
                }
            }
        }
    }
}
