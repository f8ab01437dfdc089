/*
 * Pooled, instant action that describes one weapon hit and emits it as a single hit event. The hit
 * covers the weapon and its collider, the attacking aegis, the attack id, and either a target with
 * its colliders or an obstacle with its fake-ground flag.
 */
using UnityEngine;

namespace Pankapu
{
    public class WeaponHitAction : PooledAbstractAction
    {
        #region private vars
        /// <summary>
        /// The event object belongs to the action and is reused on every start. Each time, all of
        /// its fields are overwritten from the current properties.
        /// </summary>
        WeaponHitEvent m_event = new WeaponHitEvent();
        #endregion
        #region public properties
        public override EActionType Type { get { return EActionType.WeaponHit; } }
        public override bool IsInstant { get { return true; } }
        public EWeaponHitType WeaponHitType { get; set; }
        public AbstractWeapon Weapon { get; set; }
        public WeaponCollider WeaponCollider { get; set; }
        public EAegisType SourceAegis { get; set; }
        public int AttackId { get; set; }
        public GameElement Target { get; set; }
        public Collider2D Collider { get; set; }
        public ActorCollider ActorCollider { get; set; }
        public GameObject Obstacle { get; set; }
        public bool ObstacleIsFakeGround { get; set; }

        #endregion

        public override void InitializeVars()
        {
            // Defaults describe an actor hit with no weapon, target or obstacle and an undefined
            // aegis, so no value from an earlier hit survives a call to this method.
            this.WeaponHitType = EWeaponHitType.Actor;
            this.Weapon = null;
            this.WeaponCollider = null;
            this.SourceAegis = EAegisType.Undefined;
            this.AttackId = 0;
            this.Target = null;
            this.Collider = null;
            this.ActorCollider = null;
            this.Obstacle = null;
            this.ObstacleIsFakeGround = false;
        }
        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();

            m_event.WeaponHitType = this.WeaponHitType;
            m_event.Weapon = this.Weapon;
            m_event.WeaponCollider = this.WeaponCollider;
            m_event.SourceAegis = this.SourceAegis;
            m_event.AttackID = this.AttackId;
            m_event.Target = this.Target;
            m_event.Collider = this.Collider;
            m_event.ActorCollider = this.ActorCollider;
            m_event.Obstacle = this.Obstacle;
            m_event.ObstacleIsFakeGround = this.ObstacleIsFakeGround;

            StartEvents.Add(m_event);
        }
    }
}
