/*
 * Arrow variant that, if it hit an actor, turns its impact into an explosion with a damaging zone.
 * Its WeaponHit handler sets m_hasHitActor when the hit is by this projectile. impactImpl first
 * lets the base hide the arrow and start the impact FX. It then plays the explosion sound and
 * turns on the lethal zone and its particles. StopAfterImpactFX is false while the particles are
 * active, so the end of the impact FX does not end the arrow. Instead, the particles' Disabled
 * event calls end, which also turns the lethal zone off.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourSpecialAirBowProjectileInyan : ArdourSpecialAirBowProjectile
    {
        #region Fields
        public LethalZone LethalZone;
        public ParticleSystemController LethalZoneParticles;
        public float LethalZoneRelativeDamages;

        [Header("Sounds")]
        public FMODUnity.StudioEventEmitter ExplosionEmitter;

        private bool m_hasHitActor;
        #endregion

        #region Properties
        public override bool StopAfterImpactFX
        {
            get
            {
                // True once the particles are inactive, which includes impacts that never start
                // the explosion.
                return LethalZoneParticles.gameObject.activeSelf == false;
            }
        }
        #endregion

        #region AbstractElementMessages
        public override void Initialize()
        {
            base.Initialize();

            // Reset at each launch so an earlier flight's hit does not cause an explosion.
            m_hasHitActor = false;

            // Damage is fixed at launch from the current source value, scaled by
            // LethalZoneRelativeDamages and rounded.
            LethalZone.DamagesPerHit = Mathf.RoundToInt(RelativeDamagesSource.Value * LethalZoneRelativeDamages);
        }
        #endregion

        #region MonoBehaviourMessages
        protected override void OnDestroy()
        {
            base.OnDestroy();

            LethalZone = null;
            LethalZoneParticles = null;
            ExplosionEmitter = null;
        }
        #endregion

        #region AbstractElementMessages
        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
        }
        #endregion

        #region PankapuElementMessages
        protected override void impactImpl()
        {
            base.impactImpl();

            // Without an actor hit, the impact behaves exactly like the base arrow.
            if (m_hasHitActor == true)
            {
                ExplosionEmitter.Play();

                // The subscription is added at each explosion and removed in the handler, so
                // handlers never stack.
                LethalZoneParticles.Disabled += OnLethalZoneParticlesDisabled;
                LethalZoneParticles.gameObject.SetActive(true);
                LethalZone.enabled = true;
            }
        }
        private void OnLethalZoneParticlesDisabled(object sender, System.EventArgs e)
        {
            LethalZoneParticles.Disabled -= OnLethalZoneParticlesDisabled;

            end();
        }
        #endregion

        #region Projectile
        protected override void end()
        {
            base.end();

            // Runs after the base deactivates the object, so the lethal zone does not stay enabled
            // for the next use.
            LethalZone.enabled = false;
        }
        #endregion

        #region Other Callbacks
        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent evt = args.Event as WeaponHitEvent;

            if (evt.Weapon == this)
            {
                if (evt.WeaponHitType == EWeaponHitType.Actor)
                {
                    // Only actor hits set the flag. It is read in impactImpl to decide whether to
                    // explode.
                    m_hasHitActor = true;
                }
            }
        }
        #endregion
    }
}
