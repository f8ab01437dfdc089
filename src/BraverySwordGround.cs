/*
 * Ground sword hitting weapon that adds Bravery nebula effects when its collider-activation
 * animation event fires during an attack. With the Suwata nebula equipped, the combo step with
 * index 2 spawns a row of brambles in front of the owner. Each bramble is slightly larger and
 * later than the one before. With Uspewa equipped and enough life, it fires Nebula4ThrowingWeapon.
 * The bramble spawn descriptions are kept in one array that is reused between swings.
 */
namespace Pankapu
{
    public class BraverySwordGround : HittingWeapon
    {
        public BraveryAegis Aegis;
        #region Nebulas
        [UnityEngine.Header("Nebula4")]
        public ThrowingWeapon Nebula4ThrowingWeapon;

        [UnityEngine.Header("Suwata")]
        public float SuwataRelativeDamages = 1f;
        /// <summary>
        /// Bramble layout: distance of the first bramble from the owner, spacing between brambles,
        /// count, spawn delay step, and the size of the first bramble relative to the last.
        /// </summary>
        public float FirstBrambleOffset = 3.5f;
        public float DistanceBetweenBramble = 1.25f;
        public int BrambleCount = 2;
        public float BrambleDelay = 0.1f;
        public float BrambleMinSizeFactor = 0.75f;

        /// <summary>
        /// Fraction of total life needed for the Uspewa throw; 1 means full life.
        /// </summary>
        public float LifePercentageNeeded = 1f;
        #endregion
        /// <summary>
        /// Allocated at first use with BrambleCount entries, then overwritten in place on each
        /// Suwata swing.
        /// </summary>
        private SuwataBrambleManager.SpawnInfo[] m_suwataBrambles;
        #region UnityMethods

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Aegis = null;
            this.Nebula4ThrowingWeapon = null;
            this.m_suwataBrambles = null;
        }
        #endregion

        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            // Runs the base HittingWeapon handling first, so the nebula effects are added on top
            // of the normal hit behaviour.
            base.onAnimationEvent(trackEntry, e);

            if (this.IsAttacking)
            {
                // Nothing happens without an assigned Aegis, because the damage value and the life
                // check both read it.
                if (e.Data.Name == COLLIDER_ACTIVE && this.Aegis)
                {
                    var equipedNebula = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(EAegisType.Bravery));
                    var nebulaGroup = equipedNebula ? equipedNebula.Group : NebulaData.ENabulaGroup.Undefined;

                    // With no nebula equipped the group is Undefined, so neither branch runs.
                    if (nebulaGroup == NebulaData.ENabulaGroup.Suwata)
                    {
                        // Suwata
                        if (this.CurrentComboIndex == 2)
                        {
                            // Only the combo step with index 2 reaches here.
                            if (this.m_suwataBrambles == null)
                            {
                                this.m_suwataBrambles = new SuwataBrambleManager.SpawnInfo[this.BrambleCount];
                            }

                            for (int index = 0; index < this.BrambleCount; index++)
                            {
                                // Size grows linearly from BrambleMinSizeFactor to 1; with the
                                // defaults (2 brambles, 0.75), index 0 gets 0.75 and index 1 gets
                                // 1.0.
                                float sizeFactor = this.BrambleMinSizeFactor + ((float)index / (this.BrambleCount - 1)) * (1 - this.BrambleMinSizeFactor);

                                // Facing right passes EType value 1 and facing left value 2. With
                                // the defaults, brambles sit 3.5 and 4.75 units out on the facing
                                // side with delays of 0 and 0.1. Each deals the aegis damage value
                                // times SuwataRelativeDamages, rounded to an int.
                                this.m_suwataBrambles[index] = new SuwataBrambleManager.SpawnInfo(
                                    (Pankapu.SuwataLethalZone.EType)(this.LookingToTheRight ? 1 : 2),
                                    index * this.BrambleDelay,
                                    new UnityEngine.Vector3(
                                        this.Owner.Position.x + (this.LookingToTheRight ? (this.FirstBrambleOffset + index * this.DistanceBetweenBramble) : (-this.FirstBrambleOffset - index * this.DistanceBetweenBramble)),
                                        this.Owner.Position.y),
                                    sizeFactor,
                                    UnityEngine.Mathf.RoundToInt(this.Aegis.DamagePointsFeature.Value * this.SuwataRelativeDamages),
                                    this.Owner,
                                    EAegisType.Bravery,
                                    this);
                            }

                            // The whole array goes to the manager in one call, together with the
                            // owner's ground collider and ground.
                            SuwataBrambleManager.Singleton.SpawnOnGround(this.Owner.GroundCollider, this.Owner.Ground, this.Owner.Position, this.m_suwataBrambles);
                        }
                    }
                    // Uspewa
                    else if (nebulaGroup == NebulaData.ENabulaGroup.Uspewa)
                    {
                        // Float division keeps the ratio fractional; for example, 50 of 100 life
                        // gives 0.5, which fails the default threshold of 1.
                        if ((float)this.Aegis.Owner.CurrentLifePoints / (float)this.Aegis.Owner.TotalLifePoints >= this.LifePercentageNeeded)
                        {
                            this.Nebula4ThrowingWeapon.Use();
                        }
                    }
                }
            }
        }
    }
}
