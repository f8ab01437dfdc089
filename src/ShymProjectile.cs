/*
 * Handles a Shym projectile's impact so that it is disabled only after both its particle system
 * and its animator have reported being disabled, in whichever order that happens. Enabling it
 * again reactivates both and replays the particles.
 */
using UnityEngine;

namespace Pankapu
{
    public class ShymProjectile : MovingProjectile
    {
        public AnimatorController Animator;
        public ParticleSystemController ParticleSystem;
        public FMODUnity.StudioEventEmitter ImpactEmitter;

        private int m_disableCount;

        protected override void OnEnable()
        {
            base.OnEnable();

            ParticleSystem.gameObject.SetActive(true);
            ParticleSystem.Play();
            Animator.gameObject.SetActive(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Animator = null;
            ParticleSystem = null;
            ImpactEmitter = null;
        }

        protected override void impactImpl()
        {
            base.impactImpl();
            ImpactEmitter.Play();

            // Two Disabled callbacks are pending, one per component. Each decrements the count,
            // and the second to arrive brings it to zero and disables the projectile.
            m_disableCount = 2;

            ParticleSystem.Disabled += onParticleSystemDisabledEventHandler;
            ParticleSystem.Stop();

            Animator.Disabled += onAnimatorDisabledEventHandler;
            Animator.SetBool("impact", true);
        }

        private void onParticleSystemDisabledEventHandler(object sender, System.EventArgs e)
        {
            // Unsubscribing at once keeps a repeated Disabled event from decrementing again.
            ParticleSystem.Disabled -= onParticleSystemDisabledEventHandler;
            
            m_disableCount--;
            checkDisable();
        }
        private void onAnimatorDisabledEventHandler(object sender, System.EventArgs e)
        {
            Animator.Disabled -= onAnimatorDisabledEventHandler;

            m_disableCount--;
            checkDisable();
        }

        private void checkDisable()
        {
            if (m_disableCount == 0)
            {
                disable();
            }
        }
    }
}
