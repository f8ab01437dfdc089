/*
 * Fires the Uspewa nebula's thrown weapon when the Bravery air sword's hitbox activates. Start
 * subscribes to the Skeleton's Spine events and OnDestroy unsubscribes. On a "colliderActive"
 * event during an attack, the equipped Bravery nebula and the owner's life ratio decide whether
 * Nebula4ThrowingWeapon is used.
 */
namespace Pankapu
{
    public class BraverySwordAir : GameElement
    {
        public BraveryAegis Aegis;
        public AbstractWeapon Weapon;
        public Spine.Unity.SkeletonAnimation Skeleton;
        [UnityEngine.Header("Nebula4")]
        public ThrowingWeapon Nebula4ThrowingWeapon;
        /// <summary>
        /// Fraction of total life the aegis owner must have for the throw; the default 1 means full
        /// life.
        /// </summary>
        public float LifePercentageNeeded = 1f;
        #region UnityMethods

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Aegis = null;
            this.Weapon = null;
            // The skeleton or its state may already be gone at destroy time, so both are checked
            // before detaching.
            if (this.Skeleton && this.Skeleton.state != null)
            {
                this.Skeleton.state.Event -= this.onEventHandler;
            }
            this.Skeleton = null;

            this.Nebula4ThrowingWeapon = null;
        }

        protected override void Start()
        {
            base.Start();
            this.Skeleton.state.Event += this.onEventHandler;
        }

        #endregion

        private void onEventHandler(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            // Animation events outside an attack are ignored.
            if (this.Weapon.IsAttacking)
            {
                if (e.Data.Name == "colliderActive")
                {
                    var equipedNebula = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(EAegisType.Bravery));
                    // With no equipped nebula the group becomes Undefined, and no branch below
                    // fires.
                    var nebulaGroup = equipedNebula ? equipedNebula.Group : NebulaData.ENabulaGroup.Undefined;

                    if (nebulaGroup == NebulaData.ENabulaGroup.Uspewa)
                    {
                        // Uspewa
                        if ((float)this.Aegis.Owner.CurrentLifePoints / (float)this.Aegis.Owner.TotalLifePoints >= this.LifePercentageNeeded)
                        {
                            // Reached when current over total life, computed in floats, is at
                            // least LifePercentageNeeded; for example, 80 of 100 gives 0.8, below
                            // the default 1, so nothing is thrown.
                            this.Nebula4ThrowingWeapon.Use();
                        }
                    }
                }
            }
        }
    }
}
