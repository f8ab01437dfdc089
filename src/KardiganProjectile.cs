/*
 * Projectile that plays an impact sound and an impact animation when it hits, then deactivates its
 * own game object once the animator reports Disabled.
 */
namespace Pankapu
{
    public class KardiganProjectile : MovingProjectile
    {
        public AnimatorController Animator;
        public FMODUnity.StudioEventEmitter ImpactEmitter;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.Animator = null;
            this.ImpactEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Reactivates the animator object each time the projectile is enabled.
            this.Animator.gameObject.SetActive(true);
        }

        protected override void impactImpl()
        {
            base.impactImpl();

            this.ImpactEmitter.Play();

            // Subscribed before the impact is triggered so the Disabled signal is not missed.
            this.Animator.Disabled += this.onAnimatorDisabledEventHandler;
            this.Animator.SetBool("impact", true);
        }

        private void onAnimatorDisabledEventHandler(object sender, System.EventArgs e)
        {
            this.Animator.Disabled -= this.onAnimatorDisabledEventHandler;
            // Detached first, then the projectile deactivates itself.
            this.gameObject.SetActive(false);
        }
    }
}
