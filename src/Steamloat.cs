/*
 * Defines an enemy that ignores most damage. While enabled it listens at modifier priority and
 * cancels life point changes, and blocks weapon hits, aimed at itself unless the source aegis is
 * Faith or the weapon is a bravery explosion. A Faith lure lethal zone also gets through, for life
 * point changes only. Life points, death and the DeathVar credit for a main-character kill follow
 * the same lifecycle as the other enemies that use a LifePointsFeature.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class Steamloat
        : MovableActor
    {
        #region Editor Members

        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
                                
        public int LifePoints = 100;

        #endregion

        #region Properties

        public override EActorType ActorType
        {
            get { return EActorType.Enemy; }
        }
        public override EActorID ActorID
        {
            get { return EActorID.Steamloat; }
        }
        public LifePointsFeature LifePointsFeature
        {
            get;
            protected set;
        }
        public override bool IsDead
        {
            // Zero or fewer life points counts as dead.
            get { return LifePointsFeature.Value <= 0; }
        }
        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            LifePointsFeature = new LifePointsFeature(this);
        }
        protected override void OnDestroy()
        {            
            base.OnDestroy();
            
            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Handlers are registered only while enabled, so nothing is filtered while the
            // component is disabled.
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Modifier, onLifePointsChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, onWeaponHitEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Modifier, onLifePointsChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, onWeaponHitEventHandler);
        }
        
        protected override void Initialize()
        {
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);

            if (IsDead)
            {
                LifePointsFeature.Uninitialize();

                // Only kills credited to the main character increment DeathVar.
                if (IsDeadSource != null && (IsDeadSource).Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                { 
                    GameDataVarIncrementIntAction decrementAction = new GameDataVarIncrementIntAction(DeathVar, 1);
                    decrementAction.Start();
                }
            }
        }
        #endregion

        #region Event Handlers

        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent evt = args.Event as LifePointsChangeEvent;

            // A change survives when any exemption holds. For example, a weapon hit with
            // SourceAegis Bravery, a weapon other than the bravery explosion and no lethal zone
            // reason is cancelled, while the same hit from a Faith source passes. A missing weapon
            // gives no exemption.
            if (evt.Target.Equals(this)
                    && evt.SourceAegis != EAegisType.Faith && (!evt.Weapon || evt.Weapon.WeaponID != EWeaponID.BraveryExplosion)
                    && (evt.Reason != EFeatureChangeReason.LethalZone || (evt.Source as LethalZone).LethalZoneType != LethalZone.ELethalZoneType.FaithLureTimako)
              )
            {
                evt.IsCancelled = true;
            }
        }
        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent evt = args.Event as WeaponHitEvent;

            // Same rule as for life point changes, without the lethal zone exemption; a blocked
            // hit is what SteamloatSoundManager reacts to.
            if (evt.Target == this && evt.SourceAegis != EAegisType.Faith && (!evt.Weapon || evt.Weapon.WeaponID != EWeaponID.BraveryExplosion))
            {
                evt.IsBlocked = true;
            }
        }
        #endregion
    }
}
