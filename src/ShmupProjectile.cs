/*
 * Defines a Shmup projectile whose visible body and impact animation follow its aegis. Setting
 * Aegis shows the matching body. On impact the bodies are hidden and, unless Absorbsion is set,
 * the impact sound plays and the matching impact animator is activated. When an impact animator
 * raises Disabled, the projectile disables itself.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class ShmupProjectile
        : MovingProjectile
    {
        private EAegisType m_aegis;

        [Header("Bodies")]
        public GameObject NeutralBody;
        public GameObject FaithBody;
        public GameObject BraveryBody;

        [Header("Impacts")]
        public AnimatorController    NeutralImpact;
        public AnimatorController    FaithImpact;
        public AnimatorController    BraveryImpact;
        public FMODUnity.StudioEventEmitter ImpactEmitter;
        
        #region Properties
        public EAegisType Aegis
        {
            get
            {
                return m_aegis;
            }
            set
            {
                m_aegis = value;

                // Exactly one body is active for Undefined, Faith or Bravery; any other value
                // hides all three.
                NeutralBody.SetActive(Aegis == EAegisType.Undefined);
                FaithBody.SetActive(Aegis == EAegisType.Faith);
                BraveryBody.SetActive(Aegis == EAegisType.Bravery);
            }
        }
        public bool Absorbsion
        {
            get;
            set;
        }
        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            // Handlers are attached once here and removed in OnDestroy, where each impact is
            // checked first because it may already be destroyed.
            NeutralImpact.Disabled += onImpactDisabledEventHandler;
            BraveryImpact.Disabled += onImpactDisabledEventHandler;
            FaithImpact.Disabled += onImpactDisabledEventHandler;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            NeutralBody = null;
            FaithBody = null;
            BraveryBody = null;

            if(NeutralImpact)
            {
                NeutralImpact.Disabled -= onImpactDisabledEventHandler;
            }
            NeutralImpact = null;
            if (BraveryImpact)
            {
                BraveryImpact.Disabled -= onImpactDisabledEventHandler;
            }
            BraveryImpact = null;

            if (FaithImpact)
            {
                FaithImpact.Disabled -= onImpactDisabledEventHandler;
            }
            FaithImpact = null;

            ImpactEmitter = null;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Each reuse starts without absorption, so an earlier absorbed flight does not silence
            // the next impact.
            Absorbsion = false;
        }

        protected override void impactImpl()
        {
            base.impactImpl();

            NeutralBody.SetActive(false);
            FaithBody.SetActive(false);
            BraveryBody.SetActive(false);

            // With Absorbsion set the projectile just vanishes: no sound plays and no impact
            // animator is activated, so onImpactDisabledEventHandler is not reached from this
            // path.
            if (!Absorbsion)
            {
                ImpactEmitter.Play();
                switch (Aegis)
                {
                    case EAegisType.Undefined:
                        NeutralImpact.gameObject.SetActive(true);
                        break;

                    case EAegisType.Bravery:
                        BraveryImpact.gameObject.SetActive(true);
                        break;

                    case EAegisType.Faith:
                        FaithImpact.gameObject.SetActive(true);
                        break;
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The impact animation's end, signalled by Disabled, finishes the projectile.
        /// </summary>
        private void onImpactDisabledEventHandler(object sender, EventArgs e)
        {
            disable();
        }
        #endregion
    }
}
