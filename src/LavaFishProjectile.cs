/*
 * A moving projectile that, on impact, plays its impact sound, hides its body and shows ImpactFX.
 * It disables itself only once ImpactFX raises Disabled. Initialize turns the body back on, so
 * each launch starts visible even after an earlier impact hid it.
 */
using UnityEngine;

namespace Pankapu
{
    public class LavaFishProjectile : MovingProjectile
    {
        #region PUBLIC_FIELDS

        public GameObject Body;

        public AnimatorController ImpactFX;

        public FMODUnity.StudioEventEmitter ImpactEmitter;
        #endregion

        #region UNITY_CALLBACKS
        protected override void Awake()
        {
            base.Awake();

            // The handler is removed in OnDestroy, guarded in case ImpactFX has already been
            // destroyed.
            ImpactFX.Disabled += onImpactFxDisabledEventHandler;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Body = null;

            if (ImpactFX)
                ImpactFX.Disabled -= onImpactFxDisabledEventHandler;

            ImpactFX = null;

            ImpactEmitter = null;
        }
        #endregion

        #region EVENT_HANDLERS
        private void onImpactFxDisabledEventHandler(object sender, System.EventArgs e)
        {
            disable();
        }
        #endregion

        #region PUBLIC_METHODS
        public override void Initialize()
        {
            base.Initialize();

            Body.SetActive(true);
        }

        protected override void impactImpl()
        {
            // Runs the base impact first, then adds sound and visuals; the disable waits for
            // ImpactFX.
            base.impactImpl();

            ImpactEmitter.Play();

            Body.SetActive(false);

            ImpactFX.gameObject.SetActive(true);
        }
        #endregion
    }
}
