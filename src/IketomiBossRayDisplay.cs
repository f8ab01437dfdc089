/*
 * Shows a ray in two phases. On enable, a warning stretched to the ray's length appears, and once
 * Run has counted past WarningDuration the warning is hidden and the ray content is shown.
 * Deactivate ends the ray through whichever animator applies, and the object disables itself when
 * that animator reports Disabled.
 */
using UnityEngine;

namespace Pankapu
{
    // un ray de proejctile avec warning : le warning apparait d'abord avant le projectile
    public class IketomiBossRayDisplay : GameElement
    {
        public GameObject Warning;
        public Transform WarningContainer;

        public Transform ScalableElements;
        public GameObject Content;
        public GameObject End;
        public AnimatorController EndAnimator;
        public AnimatorController ContentAnimator;

        public Vector2 Size = Vector2.one;
        public float WarningDuration = 1.0f;
        public float WarningAnimationDuration = 0.1f;
        /// <summary>
        /// Added to every renderer's sortingOrder on enable and subtracted on disable, so it must
        /// not change while the object is active or the orders drift.
        /// </summary>
        public int SortingOrder;

        public TextureOffsetHelper[] TextureOffset;
        public Renderer[] Renderers;

        /// <summary>
        /// Set by Activate; decides whether Deactivate waits on the End animator or on the content
        /// animator.
        /// </summary>
        private bool m_hasBeenActivated;
        private bool m_warningTimerEnabled;
        private float m_warningTimer;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Warning = null;
            WarningContainer = null;

            ScalableElements = null;
            Content = null;
            End = null;
            EndAnimator = null;
            ContentAnimator = null;

            TextureOffset = null;
            Renderers = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            for (int i = 0; i < Renderers.Length; i++)
            {
                Renderers[i].sortingOrder += SortingOrder;
            }

            // Only the warning's x scale follows the ray length, while ScalableElements takes both
            // Size components.
            var scale = WarningContainer.localScale;
            scale.x = Size.x;
            WarningContainer.localScale = scale;
            Warning.SetActive(true);
            m_warningTimerEnabled = true;
            m_warningTimer = 0.0f;
            m_hasBeenActivated = false;

            ScalableElements.localScale = Size;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            for (int i = 0; i < Renderers.Length; i++)
            {
                Renderers[i].sortingOrder -= SortingOrder;
            }

            // Hides the content so the next enable starts again with only the warning visible.
            Content.SetActive(false);
        }

        public override void Run()
        {
            base.Run();
            if (m_warningTimerEnabled)
            {
                m_warningTimer += Time.deltaTime;

                if (m_warningTimer > WarningDuration)
                {
                    m_warningTimerEnabled = false;
                    Content.SetActive(true);
                    Warning.SetActive(false);
                }
            }
        }

        public void Activate()
        {
            m_hasBeenActivated = true;
        }

        /// <summary>
        /// An activated ray shows End and disables once EndAnimator reports Disabled; otherwise it
        /// disables when ContentAnimator does. Either way the content animator gets its end flag if
        /// it is active. If the needed animator is absent, nothing here disables the object.
        /// </summary>
        public void Deactivate()
        {
            if (m_hasBeenActivated)
            {
                if (End)
                {
                    End.SetActive(true);
                }

                if (EndAnimator)
                {
                    EndAnimator.Disabled += onEndDisabledEventHandler;
                }
            }
            else
            {
                if (ContentAnimator)
                {
                    ContentAnimator.Disabled += onBackgroundAnimatorDisabledEventHandler;
                }
            }

            if (ContentAnimator && ContentAnimator.gameObject.activeInHierarchy)
            {
                ContentAnimator.SetBool("end", true);
            }
        }

        /// <summary>
        /// Each handler unsubscribes itself first, so a pooled instance can subscribe again on its
        /// next Deactivate without handlers stacking.
        /// </summary>
        private void onBackgroundAnimatorDisabledEventHandler(object sender, System.EventArgs e)
        {
            ContentAnimator.Disabled -= onBackgroundAnimatorDisabledEventHandler;

            gameObject.SetActive(false);
        }

        private void onEndDisabledEventHandler(object sender, System.EventArgs e)
        {
            EndAnimator.Disabled -= onEndDisabledEventHandler;

            gameObject.SetActive(false);
        }
    }
}
