/*
 * Gravity-driven projectile that turns every frame to follow its velocity. On impact it stops,
 * turns to point opposite gravity, hides its body and shows the impact animation. When that
 * animation disables itself, the projectile is disabled. Body being active serves as the "in
 * flight" flag, because impactImpl hides it.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourTimakoVolcanoProjectile : GravityProjectile
    {
        #region Fields
        public GameObject Body;
        public AnimatorController Impact;
        #endregion

        #region MonoBehaviourMessages
        protected override void Awake()
        {
            base.Awake();

            Impact.Disabled += onImpactDisabledEventHandler;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Body = null;
            Impact = null;
        }
        #endregion

        #region AbstractElementMessages
        public override void Initialize()
        {
            base.Initialize();

            Body.SetActive(true);
        }
        #endregion

        #region PankapuElementMessages
        public override void RunImpl(float deltaTime)
        {
            if (Body.activeSelf == true)
            {
                // The angle of the up direction (opposite gravity) is added to the angle of the
                // gravity-relative velocity. With gravity (0, -1) and LocalVelocity (1, 0), that
                // is 90 + 0, so z becomes 0 after subtracting 90.
                float angle = Mathf.Atan2(-GravityDirection.y, -GravityDirection.x);
                angle += Mathf.Atan2(LocalVelocity.y, LocalVelocity.x);

                Vector3 eulerAngles = this.m_transform.eulerAngles;
                eulerAngles.z = angle * Mathf.Rad2Deg - 90f;
                this.m_transform.eulerAngles = eulerAngles;
            }
        }
        #endregion

        #region Projectile
        protected override void impactImpl()
        {
            MovementEnabled = false;

            // Same up angle with no velocity term. With gravity (0, -1), z is 90 - 90 = 0.
            float angle = Mathf.Atan2(-GravityDirection.y, -GravityDirection.x);
            Vector3 eulerAngles = CachedTransform.eulerAngles;
            eulerAngles.z = angle * Mathf.Rad2Deg - 90f;
            CachedTransform.eulerAngles = eulerAngles;

            Body.SetActive(false);
            Impact.gameObject.SetActive(true);
        }
        #endregion

        #region EventHandler
        private void onImpactDisabledEventHandler(object sender, System.EventArgs e)
        {
            disable();
        }
        #endregion
    }
}
