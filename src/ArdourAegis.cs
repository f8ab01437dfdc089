/*
 * Manages the Ardour aegis's weapon loadout and its action-point gain. Awake copies the default
 * bow, air bow, special, special air and charged weapons from the base-class slots. checkNebula
 * runs on enable and on each NebulaChange event. It switches the default and nebula-specific
 * weapon and companion objects on or off, then points the base-class weapon slots at the set for
 * the equipped nebula's group. Hits from the current bows feed apGain, which adds an amount from
 * ActionPointsGeneration picked by how many action points the owner already holds. Handlers are
 * registered in OnEnable and removed in OnDisable with the same priority.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourAegis : Aegis
    {
        [Header("ArdourSteal")]
        [GameDataVar(GameDataVarList.Var.EType.Bool)]
        public string StolenVar = null;

        [Header("Suwata")]
        public GameObject SuwataDodge = null;
        public ArdourSuwataProximityMineThrower SuwataMineThrower = null;

        [Header("Inyan")]
        public ArdourBow InyanGroundBow = null;
        public ArdourBow InyanAirBow = null;
        public AbstractWeapon InyanSpecialAirBow = null;
        public ArdourInyanCrystalThrower InyanCrystalThrower = null;
        public ArdourChargedBowInyan InyanChargedBow = null;

        [Header("Nebula3")]
        public ComboWeapon Nebula3VolcanoThrower = null;
        public GameObject Nebula3DodgeMineThrower = null;

        [Header("Nebula4")]
        public ComboWeapon Nebula4GroundBow = null;
        public ComboWeapon Nebula4AirBow = null;
        public ArdourUspewaProximityMineThrower Nebula4ProximityMineThrower = null;
        public GameObject ChiiCompanion = null;

        /// <summary>
        /// Action points granted per bow hit. The array is indexed by the owner's current action
        /// points divided by 300 and floored; see apGain.
        /// </summary>
        public int[] ActionPointsGeneration = null;
        /// <summary>
        /// Once this key object has been caught, the aegis is also affected by Wind external force
        /// zones.
        /// </summary>
        public KeyObjectData FeatherKeyObject = null;

        /// <summary>
        /// Default weapons copied from the base-class slots in Awake, before any nebula replaces
        /// them, so checkNebula can restore them for groups that use the defaults.
        /// </summary>
        private ComboWeapon m_groundBow = null;
        private ComboWeapon m_airBow = null;
        private AbstractWeapon m_specialAirBow = null;
        private AbstractWeapon m_proximityMineThrower = null;
        private AbstractWeapon m_chargeBow = null;

        public override bool IsUnlocked
        {
            get
            {
                // A set StolenVar flag in the current save data locks the aegis, whatever the base
                // class reports.
                if (GameDataManager.Singleton.CurrentData.GetBoolVariable(StolenVar))
                    return false;
                return base.IsUnlocked;

            }
        }
        public override AbstractExternalForceZone.EExternalForceZoneType GetAffectedByExternalForceZones
        {
            get
            {
                AbstractExternalForceZone.EExternalForceZoneType type = base.GetAffectedByExternalForceZones;

                if (GameDataManager.Singleton.HasCaughtKeyObject(FeatherKeyObject))
                {
                    // Wind is OR-ed into the flags from the base class, so the zone types it
                    // already reports are kept.
                    type |= AbstractExternalForceZone.EExternalForceZoneType.Wind;
                }
                return type;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Runs after base.Awake and, per Unity order, before the first OnEnable. These copies
            // therefore hold the slot contents before checkNebula has changed them.
            m_groundBow = BaseWeapon;
            m_airBow = BaseAirWeapon;
            m_specialAirBow = SpecialAirWeapon;
            m_proximityMineThrower = SpecialWeapon;
            m_chargeBow = ChargedSpecialWeapon;
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            ActionPointsGeneration = null;
            FeatherKeyObject = null;
            SuwataDodge = null;
            SuwataMineThrower = null;
            InyanGroundBow = null;
            InyanAirBow = null;
            InyanSpecialAirBow = null;
            InyanCrystalThrower = null;
            InyanChargedBow = null;
            Nebula3VolcanoThrower = null;
            Nebula3DodgeMineThrower = null;
            Nebula4GroundBow = null;
            Nebula4AirBow = null;
            Nebula4ProximityMineThrower = null;
            ChiiCompanion = null;
            m_groundBow = null;
            m_airBow = null;
            m_specialAirBow = null;
            m_proximityMineThrower = null;
            m_chargeBow = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Without current save data there is no equipped nebula to read. The loadout is then
            // left as it is until a NebulaChange event arrives.
            if (GameDataManager.Singleton.CurrentData != null)
            {
                checkNebula(NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(EAegisType.Ardour)));
            }

            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OWeaponHitEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Condition, OnNebulaChangeEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OWeaponHitEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Condition, OnNebulaChangeEventHandler);
        }


        //-------------------------------------------------------------------//
        #region Event Handler

        private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            // Action points are granted only for a hit that carries a weapon, while the owner is
            // below its action-point maximum, and never for a lethal-zone change.
            LifePointsChangeEvent lifePointsChangeEvent = args.Event as LifePointsChangeEvent;
            if (lifePointsChangeEvent.Weapon && Owner.ActionPointsFeature.Value < Owner.ActionPointsFeature.MaxValue
                && lifePointsChangeEvent.Reason != EFeatureChangeReason.LethalZone)
            {
                // A projectile counts when its source is the current base or air base weapon,
                // which after checkNebula may be an Inyan or Nebula4 bow. A non-projectile hit
                // counts only for the two laser bow IDs.
                if (lifePointsChangeEvent.Weapon.IsProjectile)
                {
                    Projectile projectile = lifePointsChangeEvent.Weapon as Projectile;
                    if (projectile.SourceWeapon == BaseWeapon || projectile.SourceWeapon == BaseAirWeapon)
                    {
                        apGain();
                    }
                }
                else
                {
                    if (lifePointsChangeEvent.Weapon.WeaponID == EWeaponID.ArdourBowLaserGround || lifePointsChangeEvent.Weapon.WeaponID == EWeaponID.ArdourBowLaserAir)
                    {
                        apGain();
                    }
                }
            }
        }
        private void OWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent weaponHitEvent = args.Event as WeaponHitEvent;
            // Unblocked hits by the Inyan bow projectile also grant action points. This path does
            // not check the action-point maximum or the change reason.
            if (weaponHitEvent.Weapon && weaponHitEvent.Weapon.IsProjectile && !weaponHitEvent.IsBlocked)
            {
                if (weaponHitEvent.Weapon.WeaponID == EWeaponID.ArdourBowProjectileIynan)
                {
                    apGain();
                }
            }
        }
        void apGain()
        {
            // The bracket index is the current action points over 300, floored: 650 points gives
            // index 2 and adds ActionPointsGeneration[2]. Once the index reaches the array length,
            // nothing is added.
            int idx = Mathf.FloorToInt(Owner.ActionPointsFeature.Value / 300);
            if (idx < ActionPointsGeneration.Length)
            {
                // The gain is applied through a pooled FeatureChangeAction that uses Add, with the
                // owner as both target and source.
                FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction();
                action.Target = Owner;
                action.FeatureType = EFeatureType.ActionPoints;
                action.Operation = EOperationType.Add;
                action.Reason = EFeatureChangeReason.Undefined;
                action.Source = Owner;
                action.BaseModifier = ActionPointsGeneration[idx];
                action.Start();
            }
        }
        private void OnNebulaChangeEventHandler(PankapuEventArgs args)
        {
            NebulaChangeEvent nebulaChangeEvent = args.Event as NebulaChangeEvent;
            checkNebula(nebulaChangeEvent.NewNebula);
        }

        #endregion
        //-------------------------------------------------------------------//

        private void checkNebula(NebulaData nebula)
        {
            // A null nebula maps to Undefined, which selects the default loadout.
            NebulaData.ENabulaGroup nebulaGrp = (nebula ? nebula.Group : NebulaData.ENabulaGroup.Undefined);

            // Each of these objects is on only for its own group, so at most one of the dodge and
            // companion extras is active.
            SuwataDodge.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Suwata);
            Nebula3DodgeMineThrower.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Timako);
            ChiiCompanion.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Uspewa);

            // The default bows stay active for every group except Inyan and Uspewa, which bring
            // their own ground and air bows.
            m_groundBow.gameObject.SetActive(nebulaGrp != NebulaData.ENabulaGroup.Inyan && nebulaGrp != NebulaData.ENabulaGroup.Uspewa);
            m_airBow.gameObject.SetActive(nebulaGrp != NebulaData.ENabulaGroup.Inyan && nebulaGrp != NebulaData.ENabulaGroup.Uspewa);

            InyanGroundBow.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Inyan);
            InyanAirBow.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Inyan);

            Nebula4GroundBow.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Uspewa);
            Nebula4AirBow.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Uspewa);

            // For each of the five handled groups, exactly one special thrower is active. The
            // default proximity mine thrower is used only for Undefined.
            m_proximityMineThrower.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Undefined);
            InyanCrystalThrower.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Inyan);
            SuwataMineThrower.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Suwata);
            Nebula3VolcanoThrower.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Timako);
            Nebula4ProximityMineThrower.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Uspewa);

            // Only Inyan replaces the special air bow and the charged bow; every other group keeps
            // the defaults.
            m_specialAirBow.gameObject.SetActive(nebulaGrp != NebulaData.ENabulaGroup.Inyan);
            InyanSpecialAirBow.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Inyan);

            m_chargeBow.gameObject.SetActive(nebulaGrp != NebulaData.ENabulaGroup.Inyan);
            InyanChargedBow.gameObject.SetActive(nebulaGrp == NebulaData.ENabulaGroup.Inyan);

            // Base weapons go through UpdateBaseWeapon and UpdateBaseAirWeapon, while the three
            // special slots are assigned directly. A group outside these five cases still gets the
            // toggles above but leaves every slot unchanged.
            switch (nebulaGrp)
            {
                case NebulaData.ENabulaGroup.Inyan:
                    UpdateBaseWeapon(InyanGroundBow);
                    UpdateBaseAirWeapon(InyanAirBow);

                    SpecialWeapon = InyanCrystalThrower;
                    SpecialAirWeapon = InyanSpecialAirBow;
                    ChargedSpecialWeapon = InyanChargedBow;
                    break;

                case NebulaData.ENabulaGroup.Suwata:
                    UpdateBaseWeapon(m_groundBow);
                    UpdateBaseAirWeapon(m_airBow);

                    SpecialWeapon = SuwataMineThrower;
                    SpecialAirWeapon = m_specialAirBow;
                    ChargedSpecialWeapon = m_chargeBow;
                    break;

                case NebulaData.ENabulaGroup.Timako:
                    UpdateBaseWeapon(m_groundBow);
                    UpdateBaseAirWeapon(m_airBow);

                    SpecialWeapon = Nebula3VolcanoThrower;
                    SpecialAirWeapon = m_specialAirBow;
                    ChargedSpecialWeapon = m_chargeBow;
                    break;

                case NebulaData.ENabulaGroup.Uspewa:
                    UpdateBaseWeapon(Nebula4GroundBow);
                    UpdateBaseAirWeapon(Nebula4AirBow);

                    SpecialWeapon = Nebula4ProximityMineThrower;
                    SpecialAirWeapon = m_specialAirBow;
                    ChargedSpecialWeapon = m_chargeBow;
                    break;
                case NebulaData.ENabulaGroup.Undefined:
                    UpdateBaseWeapon(m_groundBow);
                    UpdateBaseAirWeapon(m_airBow);

                    SpecialWeapon = m_proximityMineThrower;
                    SpecialAirWeapon = m_specialAirBow;
                    ChargedSpecialWeapon = m_chargeBow;
                    break;
            }
        }
    }
}
