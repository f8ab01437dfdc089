/*
 * Fires a straight arrow toward the Direction transform when the attack animation raises
 * "colliderActive", and enforces a cooldown between attacks. m_delayTimer grows in Run and is
 * reset to zero when an attack ends. While it is below DelayBetweenAttack, the AttackStart handler
 * cancels attacks by this weapon. When an arrow fired by this weapon hits a real obstacle or a
 * grounded actor, the Ardour nebula that is equipped picks an extra ground effect: a row of
 * brambles for Suwata or a lava puddle for Timako. Both event handlers are added in OnEnable and
 * removed in OnDisable with the same priorities.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourSpecialAirBow : ThrowingWeapon
    {
        #region Fields
        public Transform Direction;
        public float ArrowSpeed = 5f;

        [Header("Suwata")]
        public float SuwataRelativeDamages = 1f;
        public float DistanceBetweenBramble = 1f;
        public int BrambleCount = 3;
        public float BrambleDelay = 0.1f;
        public float BrambleMinSizeFactor = 0.75f;
        public float DelayBetweenAttack = 0.5f;

        [Header("Nebula3")]
        public float Nebula3RelativeDamages = 1f;

        /// <summary>
        /// Buffer created on the first Suwata hit with BrambleCount * 2 + 1 entries, then refilled
        /// and reused on every later hit.
        /// </summary>
        private SuwataBrambleManager.SpawnInfo[] m_suwataBrambles;
        /// <summary>
        /// Seconds since the last attack ended; compared against DelayBetweenAttack when an attack
        /// starts.
        /// </summary>
        private float m_delayTimer;
        #endregion

        #region MonoBehaviourMessages
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Direction = null;
            m_suwataBrambles = null;
        }
        #endregion

        #region AbstractElementMessages
        protected override void OnEnable()
        {
            base.OnEnable();

            // Starts the timer at the full cooldown so the first attack after enabling is not
            // cancelled.
            m_delayTimer = DelayBetweenAttack;

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
        }
        #endregion

        #region ThrowingWeaponMessages
        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            ArdourSpecialAirBowProjectile proj = projectile as ArdourSpecialAirBowProjectile;

            proj.Position = this.Position;
            proj.Speed = ArrowSpeed;

            // The heading is stored only as the projectile's z angle; the projectile rebuilds its
            // forward vector from it each frame. For example, a target straight above gives
            // atan2(1, 0) = 90 degrees.
            Vector3 direction = (Direction.position - this.Position).normalized;
            proj.CachedTransform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
        }
        #endregion

        #region PankapuElementMessages
        public override void Run()
        {
            base.Run();

            m_delayTimer += Time.deltaTime;
        }
        #endregion

        #region WeaponMessages
        protected override void onAttackEndImpl()
        {
            base.onAttackEndImpl();

            m_delayTimer = 0f;
        }
        #endregion

        #region Spine.AnimationState.EventDelegate
        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if ((IsAttacking == true) && (e.Data.Name == "colliderActive"))
            {
                // Passes how far the track has run past the event's time, so the throw knows how
                // late it is.
                ThrowProjectile(0, trackEntry.TrackTime - e.Time);
            }
        }
        #endregion

        #region Callbacks
        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent evt = args.Event as AttackStartEvent;

            // Example: with DelayBetweenAttack 0.5, an attack that starts 0.3 seconds after the
            // last one ended is cancelled, and one that starts after 0.6 seconds goes through.
            if ((evt.Weapon == this) && (m_delayTimer < DelayBetweenAttack))
            {
                evt.IsCancelled = true;
            }
        }
        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent evt = args.Event as WeaponHitEvent;

            // Only hits by projectiles that this weapon fired are handled.
            if ((evt.Weapon.IsProjectile == true) && ((evt.Weapon as Projectile).SourceWeapon == this))
            {
                // Obstacle hits count only when the ground is not fake, and actor hits only when
                // the actor is grounded, so an effect always has ground to sit on.
                if (((evt.WeaponHitType == EWeaponHitType.Obstacle) && (evt.ObstacleIsFakeGround == false))
                    || ((evt.WeaponHitType == EWeaponHitType.Actor) && ((evt.Target as Actor).IsGrounded == true)))
                {
                    NebulaData currentNebulaData = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(EAegisType.Ardour));
                    // With no nebula equipped the group is Undefined, and neither ground effect
                    // happens.
                    NebulaData.ENabulaGroup nebulaGroup = currentNebulaData ? currentNebulaData.Group : NebulaData.ENabulaGroup.Undefined;

                    if ((nebulaGroup == NebulaData.ENabulaGroup.Suwata) || (nebulaGroup == NebulaData.ENabulaGroup.Timako))
                    {
                        GameObject ground = null;
                        Collider2D collider = null;

                        // Obstacle hits use the obstacle itself as the ground. Actor hits use the
                        // ground the actor stands on.
                        if (evt.WeaponHitType == EWeaponHitType.Obstacle)
                        {
                            ground = evt.Obstacle;
                            collider = evt.Collider;
                        }
                        else
                        {
                            Actor target = evt.Target as Actor;
                            ground = target.Ground;
                            collider = target.GroundCollider;
                        }
                        // Without a collider there is nothing to spawn on, so the hit adds no
                        // ground effect.
                        if (collider == null)
                        {
                            return;
                        }

                        switch (nebulaGroup)
                        {
                            case NebulaData.ENabulaGroup.Suwata:
                                {
                                    // One centred bramble plus a left and right pair for each
                                    // step. For example, BrambleCount 3 gives 7 entries.
                                    int brambleNb = BrambleCount * 2 + 1;

                                    if (m_suwataBrambles == null)
                                    {
                                        m_suwataBrambles = new SuwataBrambleManager.SpawnInfo[brambleNb];
                                    }

                                    Vector3 position = evt.Weapon.Position;
                                    // Example: a source value of 10 with SuwataRelativeDamages
                                    // 1.25 gives 12.5, which rounds to 12, because
                                    // Mathf.RoundToInt rounds halves to the even number.
                                    int damages = Mathf.RoundToInt(RelativeDamagesSource.Value * SuwataRelativeDamages);
                                    int index = 0;

                                    // The centre bramble has no delay and the smallest size,
                                    // BrambleMinSizeFactor.
                                    m_suwataBrambles[index++] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.Centered, 0f, new Vector3(position.x, evt.Weapon.Position.y), BrambleMinSizeFactor, damages, this.Owner, EAegisType.Ardour, this);

                                    for (int iBramble = 0; iBramble < BrambleCount; iBramble++)
                                    {
                                        // Each pair is further out and later. Step 0 gives a delay
                                        // of 0.1 and a distance of 1 with the defaults. Step 2
                                        // gives 0.3 and 3.
                                        float delay = (iBramble + 1) * BrambleDelay;
                                        float distance = (iBramble + 1) * DistanceBetweenBramble;
                                        // The size grows in a straight line from the minimum to 1
                                        // at the outermost pair. With a minimum of 0.75 and a
                                        // count of 3, the steps give about 0.833, 0.917 and 1.0.
                                        float sizeFactor = BrambleMinSizeFactor + ((iBramble + 1) / (float)BrambleCount * (1f - BrambleMinSizeFactor));

                                        m_suwataBrambles[index++] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.ToLeft, delay, new Vector3(position.x - distance, evt.Weapon.Position.y), sizeFactor, damages, this.Owner, EAegisType.Ardour, this);
                                        m_suwataBrambles[index++] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.ToRight, delay, new Vector3(position.x + distance, evt.Weapon.Position.y), sizeFactor, damages, this.Owner, EAegisType.Ardour, this);
                                    }

                                    SuwataBrambleManager.Singleton.SpawnOnGround(collider, ground, evt.Weapon.Position, m_suwataBrambles);
                                }
                                break;
                            case NebulaData.ENabulaGroup.Timako:
                                {
                                    // Damage is scaled by Nebula3RelativeDamages and rounded. The
                                    // puddle is spawned at the arrow's position and aimed at
                                    // enemies.
                                    LavaPuddleManager.Singleton.SpawnOnGround(collider, evt.Weapon.Position, 6f, Mathf.RoundToInt(RelativeDamagesSource.Value * Nebula3RelativeDamages), 5f, Owner, EAegisType.Ardour, EActorType.Enemy);
                                }
                                break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
