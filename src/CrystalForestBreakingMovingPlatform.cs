/*
 * Adds visual and sound feedback to a track-following breaking platform. Awake subscribes to its
 * break and respawn events and OnDestroy removes them. From break start until break completion,
 * Run jitters the platform's PositionOffset every frame; completion hides the renderer and places
 * the detached break-complete effect, respawn progress plays the respawn effect and pop sound near
 * the end, and respawn completion shows the renderer again.
 */
using UnityEngine;

namespace Pankapu
{
	public class CrystalForestBreakingMovingPlatform : GameElement
	{
		public FollowingTrackBreakingPlatform Platform;
		public GameObject BreakFX;
		public Transform BreakCompleteFX;
		public GameObject RespawnFX;

		public Vector2 MaxShake = new Vector2(0.03f, 0.03f);

		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter PopEmitter;
		public FMODUnity.StudioEventEmitter DepopEmitter;

		private bool m_isShaking;
		[SerializeField, HideInInspector]
		private Vector3 m_breakCompleteOffset;

        #region Unity methods.

        protected override void Awake()
        {
            base.Awake();

            // Only while the effect is still parented is its local offset recorded and the effect
            // detached to the scene root, so later moves of the platform do not carry it along;
            // the offset is serialized so it survives once the parent link is gone.
            if (BreakCompleteFX.parent != null)
            {
                m_breakCompleteOffset = BreakCompleteFX.localPosition;
                BreakCompleteFX.SetParent(null);
            }

            Platform.BreakStarted += onBreakStartedEventHandler;
            Platform.BreakCompleted += onBreakCompletedEventHandler;
            Platform.RespawnProgress += onRespawnProgressEventHandler;
            Platform.RespawnCompleted += onRespawnCompletedEventHandler;
        }

        protected override void OnDestroy()
		{
			base.OnDestroy();

			if (Platform)
			{
				Platform.BreakStarted -= onBreakStartedEventHandler;
				Platform.BreakCompleted -= onBreakCompletedEventHandler;
				Platform.RespawnProgress -= onRespawnProgressEventHandler;
				Platform.RespawnCompleted -= onRespawnCompletedEventHandler;
			}
			// References are cleared only after the event handlers have been removed from the
			// platform.
			Platform = null;
			BreakFX = null;
			BreakCompleteFX = null;
			RespawnFX = null;
			PopEmitter = null;
			DepopEmitter = null;
		}

		public override void Run()
		{
			base.Run();

			if (m_isShaking)
			{
				// A fresh random offset within plus or minus MaxShake is set each frame rather
				// than added, so the jitter never drifts away from the track.
				Platform.PositionOffset = new Vector2(Random.Range(-MaxShake.x, MaxShake.x), Random.Range(-MaxShake.y, MaxShake.y));
			}
		}

		#endregion

		private void onBreakStartedEventHandler(object sender, System.EventArgs e)
        {
            BreakFX.SetActive(true);
            m_isShaking = true;
            DepopEmitter.Play();
        }

        private void onBreakCompletedEventHandler(object sender, System.EventArgs e)
        {
            m_isShaking = false;
            Platform.Renderer.enabled = false;

            // Placed from this element's position at the moment of completion plus the recorded
            // offset, because the effect no longer follows its old parent.
            BreakCompleteFX.position = Position + m_breakCompleteOffset;
			BreakCompleteFX.gameObject.SetActive(true);
        }

        private void onRespawnCompletedEventHandler(object sender, System.EventArgs e)
        {
            Platform.Renderer.enabled = true;
        }

        private void onRespawnProgressEventHandler(FollowingTrackBreakingPlatform source, FollowingTrackBreakingPlatform.ProgressEventArgs args)
        {
            // Fires on every progress event in the last 0.9 seconds, so this guards with
            // activeSelf, as the sibling platform class does.
            if (args.Duration - args.Timer <= 0.9f && !RespawnFX.activeSelf)
            {
                // RespawnFX being active is what blocks repeated plays from the later progress
                // events.
                RespawnFX.SetActive(true);
                PopEmitter.Play();
            }
        }
    }
}
