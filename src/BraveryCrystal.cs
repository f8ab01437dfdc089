/*
 * Makes a crystal obstacle that only weapons flagged BraveryCrystalDestructor can break. While
 * enabled it listens to WeaponHit at Modifier priority and marks hits on it from other weapons as
 * blocked, while the base class passes hits on it to Hit. A destructor hit clears what stands on
 * it, turns the collider off, starts the explosion and a 0.2 second timer after which Run hides
 * both renderers; any other hit only plays the blocked sound. When the explosion reports it is
 * disabled, the crystal deactivates its own game object.
 */
using System;

namespace Pankapu
{
    public class BraveryCrystal : HitableObstacle
    {
        #region Members & properties

        public UnityEngine.SpriteRenderer Renderer;
        public UnityEngine.SpriteRenderer RendererAdd;
        public ParticleSystemController Explosion;
        public FMODUnity.StudioEventEmitter ExplosionEventEmitter;
        public FMODUnity.StudioEventEmitter HitBlockedEventEmitter;

        /// <summary>
        /// Seconds since the destroying hit, counted only while m_disableRendererTimerEnabled is
        /// set.
        /// </summary>
        protected float m_disableRendererTimer;
        protected bool m_disableRendererTimerEnabled;

        #endregion

        #region ManageableObject

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Renderer = null;
            RendererAdd = null;
            Explosion = null;
            ExplosionEventEmitter = null;
            HitBlockedEventEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Restores the renderers and collider that an earlier destruction turned off, so a
            // reactivated crystal comes back whole.
            Renderer.enabled = true;
            RendererAdd.enabled = true;
            Collider.enabled = true;
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit,
                EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
            // Paired with the removal in OnDisable so the handler is not added twice across enable
            // cycles.
            Explosion.Disabled += OnExplosionDisabledEventHandler;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit,
                EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
            Explosion.Disabled -= OnExplosionDisabledEventHandler;
        }

        #endregion

        #region GameElement

        public override void Run()
        {
            base.Run();
            if (m_disableRendererTimerEnabled)
            {
                m_disableRendererTimer += UnityEngine.Time.deltaTime;
                // Renderers stay visible for 0.2 s after the hit, roughly 12 frames at 60 fps,
                // before being hidden while the explosion plays on.
                if (m_disableRendererTimer > 0.2f)
                {
                    Renderer.enabled = false;
                    RendererAdd.enabled = false;
                    m_disableRendererTimerEnabled = false;
                }
            }
        }

        #endregion

        #region Event Handling

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;
            if (e.Target == this && !e.Weapon.BraveryCrystalDestructor)
            {
                // Flags the event instead of acting on it, so other WeaponHit handlers can see
                // that this hit was blocked.
                e.IsBlocked = true;
            }
        }

        protected override void Hit(WeaponHitEvent e)
        {
            if (e.Weapon.BraveryCrystalDestructor)
            {
                ClearGroundedElements();
                m_disableRendererTimer = 0f;
                m_disableRendererTimerEnabled = true;
                Collider.enabled = false;
                Explosion.gameObject.SetActive(true);
                ExplosionEventEmitter.Play();
            }
            else
            {
                HitBlockedEventEmitter.Play();
            }
        }

        private void OnExplosionDisabledEventHandler(object sender, EventArgs e)
        {
            gameObject.SetActive(false);
        }

        #endregion
    }
}
