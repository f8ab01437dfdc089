/*
 * Reconfigures the Bravery aegis's weapons and its owner's blocking flags for the equipped nebula
 * group, and turns blocks into action points. On enable it reads the equipped nebula from the
 * current save data, passes it to checkNebula, and registers handlers for actor hits, grapple
 * tries, weapon hits, loot and nebula changes. OnDisable stops the Timako stat modifiers before
 * removing those handlers. checkNebula swaps SpecialWeapon and ChargedSpecialWeapon, so Awake must
 * first keep the inspector-assigned weapons in m_swordThrow and m_explosion. The block handlers
 * share GenerateActionPoints, which reads m_nebulaGroup to scale each gain.
 */
using Pankapu.Helper;
using UnityEngine;
using UnityEngine.Serialization;

namespace Pankapu
{
    public class BraveryAegis : Aegis
    {
        #region Public members
        /// <summary>
        /// Base action point gains, indexed by the owner's current action points in hundreds and
        /// clamped to the last entry (see GenerateActionPoints); it needs at least one entry.
        /// </summary>
        public int[]            ActionPointsGeneration;
        /// <summary>
        /// Once this key object is caught, the aegis is affected by wall zones and gravity
        /// switches, and looting it makes the owner re-check gravity zones.
        /// </summary>
        public KeyObjectData    MagnetKeyObject;

        [Header("Suwata")]
        public SuwataSatelliteThrower   SuwataSatelliteThrower;

        [Header("Inyan")]
        public BraveryInyanMineThrower  InyanMineThrower;
        public BraveryInyanLaserBeam    InyanLaserBeam;
        public GameObject               InyanRodeoCrystalThrower;

        [Header("Timako")]
        [FormerlySerializedAs("Nebula3DamageBoost")]
        public AbstractWeapon           TimakoDamageBoost;
        [FormerlySerializedAs("Nebula3ActionPointsGenerationMultiplier")]
        public float                    TimakoActionPointsGenerationMultiplier = 0.5f;
        [FormerlySerializedAs("Nebula3ResistanceModifier")]
        public float                    TimakoResistanceModifier = 25.0f;
        [FormerlySerializedAs("Nebula3DamagesModifier")]
        public float                    TimakoDamagesModifier = -25.0f;

        [Header("Uspewa")]
        [FormerlySerializedAs("Nebula4BlockFX")]
        public GameObject               UswpewaBlockFX;
        [FormerlySerializedAs("Nebula4BlockFxPosition")]
        public Transform                UspewaBlockFxPosition;
        [FormerlySerializedAs("Nebula4ActionPointsGenerationMultiplier")]
        public float                    UspewaActionPointsGenerationMultiplier = 0.5f;
        [FormerlySerializedAs("Nebula4Explosion")]
        public AbstractWeapon           UspewaExplosion;
        #endregion

        #region Private members
        /// <summary>
        /// ChargedSpecialWeapon as set before checkNebula runs; restored as the charged weapon when
        /// the group is Undefined.
        /// </summary>
        private AbstractWeapon              m_explosion;
        /// <summary>
        /// SpecialWeapon as set before checkNebula runs; used as the special weapon for every group
        /// except Inyan.
        /// </summary>
        private AbstractWeapon              m_swordThrow;
        private NebulaData.ENabulaGroup     m_nebulaGroup;
        /// <summary>
        /// Pool of Uspewa block effects built in Awake from UswpewaBlockFX, drawn from on each
        /// blocked projectile.
        /// </summary>
        private GameObjectPool              m_nebula4BlockFxPool;
        // Nebula3
        private FeatureChangeAction          m_nebula3ResitanceModifierAction;
        private FeatureChangeAction          m_nebula3DamagesModifierAction;
        #endregion

        #region Properties
        /// <summary>
        /// Both properties depend only on whether the magnet key object has been caught in the game
        /// data.
        /// </summary>
        public override bool AffectedByWallZone {
            get {
                return GameDataManager.Singleton.HasCaughtKeyObject( MagnetKeyObject );
            }
        }
        public override bool AffectedByGravitySwitch {
            get {
                return GameDataManager.Singleton.HasCaughtKeyObject( MagnetKeyObject );
            }
        }
        #endregion

        #region Awake/Destroy
        /// <summary>
        /// Caches the special and charged weapons before any checkNebula call replaces them, so the
        /// originals can be restored when the group changes back.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            m_explosion = ChargedSpecialWeapon;
            m_swordThrow = SpecialWeapon;
            // Nebula4
            m_nebula4BlockFxPool = new GameObjectPool( UswpewaBlockFX, 1, true, null );
        }

        /// <summary>
        /// Clears serialized and cached references when the aegis is destroyed.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();

            MagnetKeyObject = null;
            SuwataSatelliteThrower = null;
            InyanMineThrower = null;
            InyanLaserBeam = null;
            InyanRodeoCrystalThrower = null;
            TimakoDamageBoost = null;
            UswpewaBlockFX = null;
            UspewaBlockFxPosition = null;
            UspewaExplosion = null;

            m_explosion = null;
            m_swordThrow = null;
            m_nebula4BlockFxPool = null;
            m_nebula3ResitanceModifierAction = null;
            m_nebula3DamagesModifierAction = null;
        }
        #endregion

        protected override void OnEnable() {
            base.OnEnable();

            // With no current data the nebula is not applied here, and the weapon setup stays as
            // it is until a NebulaChange event arrives.
            if ( GameDataManager.Singleton.CurrentData != null ) {
                checkNebula( NebulaData.GetById( GameDataManager.Singleton.CurrentData.GetEquipedNebula( EAegisType.Bravery ) ) );
            }
            EventDispatcher.Singleton.addEventHandler( EEventType.ActorHit, EventDispatcher.EPriority.Condition, OnActorHitEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.NebulaChange, EventDispatcher.EPriority.Condition, OnNebulaChangeEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, OnWeaponGrappleTryEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.Loot, EventDispatcher.EPriority.Condition, onLootEventHandler );
        }

        protected override void OnDisable() {
            // Stop all nebula action before removing handler
            stopNebulaActions();

            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler( EEventType.ActorHit, EventDispatcher.EPriority.Condition, OnActorHitEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.NebulaChange, EventDispatcher.EPriority.Condition, OnNebulaChangeEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, OnWeaponGrappleTryEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.Loot, EventDispatcher.EPriority.Condition, onLootEventHandler );
        }

        #region Private functions
        private void stopNebulaActions() {
            stopTimakoActions();
        }

        /// <summary>
        /// Each action exists only after Timako has been applied once, so both are null-checked
        /// before stopping.
        /// </summary>
        private void stopTimakoActions() {
            if ( m_nebula3ResitanceModifierAction != null ) {
                m_nebula3ResitanceModifierAction.Stop();
            }
            if ( m_nebula3DamagesModifierAction != null ) {
                m_nebula3DamagesModifierAction.Stop();
            }
        }

        /// <summary>
        /// A null nebula is treated as Undefined. For Inyan, the laser beam is shown and becomes
        /// SpecialWeapon, the sword throw is hidden, the mine thrower becomes the charged weapon
        /// and the rodeo crystal thrower is shown. For Undefined, the sword throw and the cached
        /// explosion are used. Timako lets the owner block on both sides; Uspewa sends blocked
        /// projectiles back to their sender.
        /// </summary>
        private void checkNebula(NebulaData nebula) {
            m_nebulaGroup = nebula ? nebula.Group : NebulaData.ENabulaGroup.Undefined;
            Owner.BlockBothSide = m_nebulaGroup == NebulaData.ENabulaGroup.Timako;
            Owner.BlockSendBackProjectile = Owner.BlockSendBackProjectileToSender = m_nebulaGroup == NebulaData.ENabulaGroup.Uspewa;
            InyanLaserBeam.gameObject.SetActive( m_nebulaGroup == NebulaData.ENabulaGroup.Inyan );
            m_swordThrow.gameObject.SetActive( m_nebulaGroup != NebulaData.ENabulaGroup.Inyan );
            SpecialWeapon = m_nebulaGroup == NebulaData.ENabulaGroup.Inyan ? InyanLaserBeam : m_swordThrow;
            InyanMineThrower.gameObject.SetActive( m_nebulaGroup == NebulaData.ENabulaGroup.Inyan );
            SuwataSatelliteThrower.gameObject.SetActive( m_nebulaGroup == NebulaData.ENabulaGroup.Suwata );
            TimakoDamageBoost.gameObject.SetActive( m_nebulaGroup == NebulaData.ENabulaGroup.Timako );
            UspewaExplosion.gameObject.SetActive( m_nebulaGroup == NebulaData.ENabulaGroup.Uspewa );
            m_explosion.gameObject.SetActive( m_nebulaGroup == NebulaData.ENabulaGroup.Undefined );
            // Nebula3
            if ( m_nebulaGroup == NebulaData.ENabulaGroup.Timako ) {
                if ( m_nebula3ResitanceModifierAction == null ) {
                    m_nebula3ResitanceModifierAction = new FeatureChangeAction();
                    m_nebula3ResitanceModifierAction.FeatureType = EFeatureType.ResistancePoints;
                    m_nebula3ResitanceModifierAction.Source = this;
                    m_nebula3ResitanceModifierAction.SourceAegis = EAegisType.Bravery;
                    m_nebula3ResitanceModifierAction.Target = this;
                    m_nebula3ResitanceModifierAction.Operation = EOperationType.AddPercent;
                    m_nebula3ResitanceModifierAction.BaseModifier = TimakoResistanceModifier;
                }
                if ( m_nebula3DamagesModifierAction == null ) {
                    m_nebula3DamagesModifierAction = new FeatureChangeAction();
                    m_nebula3DamagesModifierAction.FeatureType = EFeatureType.DamagePoints;
                    m_nebula3DamagesModifierAction.Source = this;
                    m_nebula3DamagesModifierAction.SourceAegis = EAegisType.Bravery;
                    m_nebula3DamagesModifierAction.Target = this;
                    m_nebula3DamagesModifierAction.Operation = EOperationType.AddPercent;
                    m_nebula3DamagesModifierAction.BaseModifier = TimakoDamagesModifier;
                }
                m_nebula3ResitanceModifierAction.Start();
                m_nebula3DamagesModifierAction.Start();
            }
            else {
                stopTimakoActions();
            }
            // Rodeo Attack
            switch ( m_nebulaGroup ) {
                case NebulaData.ENabulaGroup.Inyan:
                    ChargedSpecialWeapon = InyanMineThrower;
                    break;
                case NebulaData.ENabulaGroup.Suwata:
                    ChargedSpecialWeapon = SuwataSatelliteThrower;
                    break;
                case NebulaData.ENabulaGroup.Timako:
                    ChargedSpecialWeapon = TimakoDamageBoost;
                    break;
                case NebulaData.ENabulaGroup.Uspewa:
                    ChargedSpecialWeapon = UspewaExplosion;
                    break;
                case NebulaData.ENabulaGroup.Undefined:
                    ChargedSpecialWeapon = m_explosion;
                    break;
            }
            InyanRodeoCrystalThrower.SetActive( m_nebulaGroup == NebulaData.ENabulaGroup.Inyan );
        }

        /// <summary>
        /// Does nothing when the owner's action points are already at their maximum. Otherwise it
        /// adds a table-based amount, scaled by the Timako multiplier or, for blocked projectiles,
        /// the Uspewa multiplier.
        /// </summary>
        private void GenerateActionPoints( bool projectileBlocked ) {
            if ( Owner.ActionPointsFeature.Value >= Owner.ActionPointsFeature.MaxValue ) {
                return;
            }

            // Taken from the shared action pool and configured to add to the owner's ActionPoints
            // feature.
            FeatureChangeAction changeAction = ActionPool<FeatureChangeAction>.GetAction();
            changeAction.Target = Owner;
            changeAction.FeatureType = EFeatureType.ActionPoints;
            changeAction.Operation = EOperationType.Add;
            changeAction.Reason = EFeatureChangeReason.Undefined;
            changeAction.Source = Owner;
            // Example: 250 current points give index 2; with a three-entry table, 450 points give
            // min(2, 4) = 2, the last entry.
            changeAction.BaseModifier = ActionPointsGeneration[ Mathf.Min( ActionPointsGeneration.Length - 1, Mathf.FloorToInt( (float)( Owner.ActionPointsFeature.Value / 100 ) ) ) ];

            switch ( m_nebulaGroup ) {
                case NebulaData.ENabulaGroup.Timako:
                    changeAction.BaseModifier *= TimakoActionPointsGenerationMultiplier;
                    break;
                case NebulaData.ENabulaGroup.Uspewa:
                    if ( projectileBlocked ) {
                        changeAction.BaseModifier *= UspewaActionPointsGenerationMultiplier;
                    }
                    break;
            }
            changeAction.Start();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Only blocks where the owner is among the blockers and the other actor's hit damage is
        /// above zero count; these are never treated as projectiles.
        /// </summary>
        private void OnActorHitEventHandler( PankapuEventArgs args )
        {
            ActorHitEvent e = args.Event as ActorHitEvent;
            if ( e.IsBlocked && e.BlockingActors.Contains( Owner ) && e.FindOtherActor( Owner ).ActorHitDamages > .0f ) {
                GenerateActionPoints( false );
            }
        }

        private void OnNebulaChangeEventHandler( PankapuEventArgs args )
        {
            NebulaChangeEvent e = args.Event as NebulaChangeEvent;
            checkNebula( e.NewNebula );
        }

        /// <summary>
        /// A grapple try blocked by the owner also grants action points, counted as non-projectile.
        /// </summary>
        private void OnWeaponGrappleTryEventHandler( PankapuEventArgs args )
        {
            WeaponGrappleTryEvent e = args.Event as WeaponGrappleTryEvent;
            if ( e.IsBlocked && e.Targets.Contains( Owner ) ) {
                GenerateActionPoints( false );
            }
        }

        /// <summary>
        /// The projectile flag requires a weapon on the event; under Uspewa a blocked projectile
        /// also spawns a pooled block effect.
        /// </summary>
        private void OnWeaponHitEventHandler( PankapuEventArgs args )
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;
            if ( e.IsBlocked && e.Target == Owner ) {
                GenerateActionPoints( e.Weapon && e.Weapon.IsProjectile );
                if ( e.Weapon && e.Weapon.IsProjectile && m_nebulaGroup == NebulaData.ENabulaGroup.Uspewa ) {
                    GameObject blockFxObject = m_nebula4BlockFxPool.GetObject();
                    Transform blockFx = blockFxObject.GetComponent<Transform>();
                    // Parenting to the anchor lets position, rotation and scale be set relative to
                    // it. Detaching afterwards leaves the effect at that world pose instead of
                    // following the anchor.
                    blockFx.SetParent( UspewaBlockFxPosition );
                    blockFx.localPosition = UspewaBlockFxPosition.localPosition;
                    blockFx.localEulerAngles = Vector3.zero;
                    blockFx.localScale = Vector3.one;
                    blockFx.SetParent( null );
                    blockFxObject.SetActive( true );
                }
            }
        }

        /// <summary>
        /// Catching the magnet key object changes AffectedByGravitySwitch, so the owner
        /// re-evaluates gravity zones at once.
        /// </summary>
        private void onLootEventHandler( PankapuEventArgs args )
        {
            LootEvent le = args.Event as LootEvent;
            if ( le.Looter == this.Owner && le.Loot.LootType == ELootType.KeyObject ) {
                KeyObjectLoot keyObjectLoot = le.Loot as KeyObjectLoot;
                if ( keyObjectLoot.Data == MagnetKeyObject ) {
                    Owner.CheckGravityZones();
                }
            }
        }
        #endregion
    }
}
