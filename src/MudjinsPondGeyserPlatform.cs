/*
 * Visual and sound layer for a GeyserPlatform, driven by its events. Enabling restarts the
 * animator, places the effects and plays the start sound; disabling plays the disable state. While
 * the platform moves up, the bubbles stop and the effects track it. When it finishes going down, a
 * splash shows, the bubbles resume and the splash sound plays. Awake detaches the effects and
 * emitters from this hierarchy so they keep their own world positions.
 */
using UnityEngine;

namespace Pankapu
{
    public class MudjinsPondGeyserPlatform : MonoBehaviour
    {
        public GeyserPlatform Target;
        public Animator Animator;
        public ParticleSystem Bubbles;
        public GameObject Splash;
        public Transform FX_Top;
        public Transform FX_Bottom;
        public float FX_BottomHeight = 6.63f;
        public float FX_BottomOffset = -0.3f;

        public FMODUnity.StudioEventEmitter StartEmitter;
        public FMODUnity.StudioEventEmitter SplashEmitter;

        /// <summary>
        /// The top effect's local y at Awake, reused after detaching as a world offset above the
        /// platform.
        /// </summary>
        private float m_initialTopOffset;
        #region MonoBehaviour Members

        void Awake()
        {
            Target.GeyserEnabledChanged += Target_GeyserEnabledChanged;
            Target.MovementProgress += Target_MovementProgress;
            Target.MovementCompleted += Target_MovementCompleted;
            m_initialTopOffset = FX_Top.localPosition.y;
            //Parenting
            FX_Top.parent = null;
            FX_Bottom.parent = null;
            StartEmitter.transform.SetParent(null, true);
            SplashEmitter.transform.SetParent(null, true);
        }

        private void OnDestroy()
        {
            Target = null;
            Animator = null;
            Bubbles = null;
            Splash = null;
            FX_Top = null;
            FX_Bottom = null;

            StartEmitter = null;
            SplashEmitter = null;
        }
        #endregion

        #region Event Handlers
        private void Target_GeyserEnabledChanged(object sender, System.EventArgs e)
        {
            if (Target.GeyserEnabled)
            {
                Animator.enabled = true;
                // Normalized time 0 restarts the state from its beginning even if it was already
                // playing.
                Animator.Play("Enabled", -1, 0);
                updateFx();
                StartEmitter.Play();
            }
            else
            {
                Animator.Play("Disable", -1, 0);
            }
        }

        private void Target_MovementCompleted(object sender, System.EventArgs e)
        {
            // Only the end of a downward move splashes; an upward move ends without one.
            if (Target.Mode == GeyserPlatform.EMode.GoingDown)
            {
                Splash.SetActive(true);
                var ems = Bubbles.emission;
                ems.enabled = true;
                SplashEmitter.Play();
            }
        }
        private void Target_MovementProgress(object sender, System.EventArgs e)
        {
            if (Target.Mode == GeyserPlatform.EMode.GoingUp)
            {
                var ems = Bubbles.emission;
                ems.enabled = false;
                updateFx();
            }
        }

        #endregion

        #region Private Methods
        private void updateFx()
        {
            // Keeps the top effect at the platform position plus the offset recorded in Awake.
            FX_Top.transform.position = new Vector3(Target.Position.x, Target.Position.y + m_initialTopOffset, Target.Position.z);
            // The column height above the disabled position is divided by the art's height in
            // units and clamped at 0. A platform 7 above, with offset -0.3 and height 6.63, gives
            // 6.7 / 6.63 ≈ 1.01.
            FX_Bottom.localScale = new Vector3(FX_Bottom.localScale.x, Mathf.Max(0, Target.Position.y - Target.DisabledPosition.y + FX_BottomOffset) / FX_BottomHeight, FX_Bottom.localScale.z);
        }

        private void clearFx()
        {
            Animator.enabled = false;
        }
        #endregion
    }
}
