namespace Pankapu
{
    using UnityEngine;

    /// <summary>
    /// Weapon hits Target (or an obstacle). Handlers may block or cancel the hit, or set
    /// where it happened.
    /// </summary>
    public class WeaponHitEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public WeaponHitEvent()
            : base(EEventType.WeaponHit)
        {}
        #endregion
        #region Methods : public    //===================================

        /// <summary>
        /// Clears what handlers set during the previous dispatch of a reused event.
        /// </summary>
        public override void InitializeExecutionVars()
        {
            base.InitializeExecutionVars();
            IsBlocked = false;
            SendBack = false;
            SendBackSource = null;
            SendBackToSender = false;
            WeaponHitPositionSetted = false;
        }

        /// <summary>
        /// Name the hit kinds are also read under: a damaging hit is a hit on an actor.
        /// </summary>
        public static class EWeaponHitType
        {
            public const Pankapu.EWeaponHitType Damage = Pankapu.EWeaponHitType.Actor;
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public Pankapu.EWeaponHitType WeaponHitType { get; set; }
        public AbstractWeapon Weapon { get; set; }
        public WeaponCollider WeaponCollider { get; set; }
        public EAegisType SourceAegis { get; set; }
        public int AttackID { get; set; }
        public GameElement Target { get; set; }
        public Collider2D Collider { get; set; }
        public ActorCollider ActorCollider { get; set; }
        public GameObject Obstacle { get; set; }
        public bool ObstacleIsFakeGround { get; set; }
        public bool IsBlocked { get; set; }
        public bool SendBack { get; set; }
        public Actor SendBackSource { get; set; }
        public bool SendBackToSender { get; set; }
        public Vector2 WeaponHitPosition { get; set; }
        public bool WeaponHitPositionSetted { get; set; }
        #endregion
    }
}
