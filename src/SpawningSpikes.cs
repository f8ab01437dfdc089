using FMODUnity;
using Spine;
using Spine.Unity;
using UnityEngine;
using PA = Pankapu.Helper.Math;

namespace Pankapu
{
	/// <summary>
	/// Specific spawning spikes element.
	/// </summary>
	[ExecuteInEditMode]
	public class SpawningSpikes : GameElement
	{
		/// <summary>
		/// The spawning obstacle of the spikes.
		/// </summary>
		public SpawningObstacle Obstacle;

		/// <summary>
		/// The lethal zone of the spikes.
		/// </summary>
		public LethalZone LethalObstacle;

		/// <summary>
		/// The bodies of the spikes.
		/// </summary>
		public SkeletonAnimation[] Bodies;

		/// <summary>
		/// Selected body for the spawning spikes in game.
		/// </summary>
		[SerializeField, HideInInspector]
		private SkeletonAnimation m_selectedBody;

		/// <summary>
		/// Sound emitter for enabling spikes.
		/// </summary>
		[Header("Sounds")]
		public StudioEventEmitter PopEmitter;

		/// <summary>
		/// Animation id for the pop animation.
		/// </summary>
		public const string POP_ANIMATION = "Pop";

		/// <summary>
		/// Animation id for the depop animation.
		/// </summary>
		public const string DEPOP_ANIMATION = "Depop";

		/// <summary>
		/// Animation id for the static on animation.
		/// </summary>
		public const string STATIC_ON_ANIMATION = "Static_on";

		/// <summary>
		/// Animation id for the static off animation.
		/// </summary>
		public const string STATIC_OFF_ANIMATION = "Static_off";

		/// <summary>
		/// Animation id for the loop animation.
		/// </summary>
		public const string LOOP_ANIMATION = "Loop_flaque";

		/// <summary>
		/// An event callback id raised when spikes have their damages enabled.
		/// </summary>
		public const string DAMAGES_ENABLED_EVENT = "DamagesEnabled";

		/// <summary>
		/// An event callback id raised when spikes have their damages disabled.
		/// </summary>
		public const string DAMAGES_DISABLED_EVENT = "DamagesDisabled";

		/// <summary>
		/// The activation zone.
		/// </summary>
		public Rect ActivationZone = new Rect(0f, 0f, 10f, 10f);

		/// <summary>
		/// True when the pop timer is currently running.
		/// </summary>
		private bool m_enabledTimerActivated;

		/// <summary>
		/// Timer for updating the current timer progress for pop animation.
		/// </summary>
		private float m_enabledTimer;

		/// <summary>
		/// True when the depop timer is currently running.
		/// </summary>
		private bool m_disabledTimerActivated;

		/// <summary>
		/// Timer for updating the current timer progress for depop animation.
		/// </summary>
		private float m_disabledTimer;

		/// <summary>
		/// Stores the duration of the disable animation.
		/// </summary>
		private float m_disableAnimationDuration;

		/// <summary>
		/// Stores the duration of the enable animation.
		/// </summary>
		private float m_enableAnimationDuration;

		/// <summary>
		/// Frame at which the camera rect was cached.
		/// </summary>
		private static int s_cameraRectCacheFrame = -1;

		/// <summary>
		/// Cache the main camera rect so it's computed only once by frame.
		/// </summary>
		private static Rect s_mainCameraRectCached;

		/// <summary>
		/// Stores the previous platform position for updating itself, the overlap and the computation.
		/// </summary>
		private Vector3 m_previousPosition;

		/// <summary>
		/// True when the world rect has been computed for platform.
		/// </summary>
		private bool m_hasWorldRect;

		/// <summary>
		/// Activation zone rect in world space.
		/// </summary>
		private Rect m_worldRect;

		/// <summary>
		/// Cached game object of the selected body.
		/// </summary>
		private GameObject m_selectedBodyGo;

		/// <summary>
		/// True if the selected body is currently visible.
		/// </summary>
		private bool m_selectedBodyIsVisible;

		/// <summary>
		/// Gets or sets the selected body of the spikes.
		/// </summary>
		/// <value>The selected body of spikes.</value>
		public SkeletonAnimation SelectedBody
		{
			get
			{
				return m_selectedBody;
			}
			set
			{
				m_selectedBody = value;
				// Setting the body re-runs the visibility pass, so exactly one entry of Bodies
				// stays active: the one equal to the new value. A null value deactivates them all.
				UpdateBodyVisibility();
			}
		}

		/// <summary>
		/// Called on awake.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			UpdateBodyVisibility();
			// The body's game object and its active flag are cached here, after the visibility
			// pass, so LateRun can toggle it without fetching the game object every frame.
			m_selectedBodyGo = SelectedBody.gameObject;
			m_selectedBodyIsVisible = m_selectedBodyGo.activeSelf;
			// The subscriptions are removed in OnDestroy, but only while Obstacle is still set.
			Obstacle.WarningBeforeEnableStart += onEnabledWarning;
			Obstacle.WarningBeforeDisableStart += onDisabledWarning;
		}

		/// <summary>
		/// Called on destroy.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			m_selectedBody = null;
			m_selectedBodyGo = null;
			if (Obstacle)
			{                
				Obstacle.WarningBeforeEnableStart -= onEnabledWarning;
				Obstacle.WarningBeforeDisableStart -= onDisabledWarning;
			}
			Obstacle = null;
			LethalObstacle = null;
			Bodies = null;
			PopEmitter = null;
		}

		/// <summary>
		/// Called on start.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			// Fetch the time when the animations are finished.
			m_enableAnimationDuration = SelectedBody.Skeleton.Data.FindAnimation(POP_ANIMATION).Duration;
			m_disableAnimationDuration = SelectedBody.Skeleton.Data.FindAnimation(DEPOP_ANIMATION).Duration;

			// Start in deactivated state.
			SelectedBody.state.SetAnimation(0, STATIC_OFF_ANIMATION, true);
			// Track 1 keeps the looping animation running on its own, independent of the on/off
			// state that track 0 plays.
			SelectedBody.state.AddAnimation(1, LOOP_ANIMATION, true, 0f);
			// Damage switching is driven by the DamagesEnabled and DamagesDisabled events keyed in
			// the animations, not by the sequencer timing.
			SelectedBody.state.Event += OnAnimationEvent;
		}

		/// <summary>
		/// Returns true if this element has a late run to execute.
		/// </summary>
		/// <value><c>true</c> if this element has a late run; otherwise, <c>false</c>.</value>
		public override bool HasLateRun
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Called after all the run.
		/// </summary>
		public override void LateRun()
		{
			base.LateRun();
			// Update time from enabled animation.
			if (m_enabledTimerActivated)
			{
				// The timers keep counting while the body is hidden, so an animation resumed on
				// reappearing starts where it would have been.
				m_enabledTimer += Time.deltaTime;
				m_enabledTimerActivated	= m_enabledTimer < m_enableAnimationDuration;
			}
			// Update time from disabled animation.
			if (m_disabledTimerActivated)
			{
				m_disabledTimer  += Time.deltaTime;
				m_disabledTimerActivated = m_disabledTimer < m_disableAnimationDuration;
			}

			// Fetch camera rect if needed.
			if (s_cameraRectCacheFrame != Time.frameCount)
			{
				Camera camera = m_gameManagerCached.MainCamera.Camera;   
				Transform cameraTransform = m_gameManagerCached.MainCamera.CachedTransform;             
				Vector3 cameraPosition = cameraTransform.position;
				float camHeight = camera.orthographicSize * 2f;
				float camWidth = camHeight * camera.aspect;
				s_mainCameraRectCached = new Rect(cameraPosition.x - camWidth / 2.0f,
		                                         cameraPosition.y - camera.orthographicSize,
		                                         camWidth,
		                                         camHeight);
				s_cameraRectCacheFrame = Time.frameCount;
			}

			// Update activation zone if needed.        
			var position = m_transform.position;
			// The world rect is only recomputed when the element has moved in x or y.
			// m_hasWorldRect forces the first computation.
			if (position.x != m_previousPosition.x || position.y != m_previousPosition.y || !m_hasWorldRect)
			{
                m_hasWorldRect = true;
                m_worldRect = Pankapu.Helper.Math.ConvertFromLocalToWorldSpace(m_transform, ActivationZone, true);        
				m_previousPosition = position;
			}

			// Activate/Deactivate according to overlap.
			if (m_worldRect.Overlaps(s_mainCameraRectCached))
			{
				if (!m_selectedBodyIsVisible)
				{
					m_selectedBodyIsVisible = true;
					m_selectedBodyGo.SetActive(true);
					// When the body reappears it does not replay animation events it missed while
					// hidden. The lethal state is set here directly from the sequence state, or an
					// in-progress animation resumes at the elapsed time.
					if (Obstacle.IsSequenceEnabled)
					{
						if (m_disabledTimerActivated)
						{
							playDisableAnimation(m_disabledTimer);
						}
						else
						{
							LethalObstacle.enabled = true;
							SelectedBody.state.SetAnimation(0, STATIC_ON_ANIMATION, true);
						}					
					}
					else
					{
						if (m_enabledTimerActivated)
						{
							playEnableAnimation(m_enabledTimer);
						}
						else
						{
							LethalObstacle.enabled = false;
							SelectedBody.state.SetAnimation(0, STATIC_OFF_ANIMATION, true);
						}						
					}					
				}
			}
			else if (m_selectedBodyIsVisible)
			{
				m_selectedBodyIsVisible = false;
				// While the body is hidden, its animation events do not fire, so LethalObstacle
				// keeps whatever state it had.
				m_selectedBodyGo.SetActive(false);
			}
		}

		/// <summary>
		/// Updates the visibility of all selectable bodies.
		/// </summary>
		public void UpdateBodyVisibility()
		{
			var bodies = Bodies;
			for (int i = 0; i < bodies.Length; i++)
			{
				SkeletonAnimation body = bodies[i];
				body.gameObject.SetActive(body == SelectedBody);
			}
		}

		/// <summary>
		/// Called on enabled warning.
		/// </summary>
		/// <param name="source">Source.</param>
		/// <param name="args">Arguments.</param>
		private void onEnabledWarning(SequencerItem source, SequencerItem.EnabledEventArgs args)
		{
			// Play animation only if the selected body is visible.
			if (m_selectedBodyGo.activeSelf)
			{
				playEnableAnimation(args.TimeElapsed);
			}

			// Set enabled timer.
			m_disabledTimerActivated = false;
			m_enabledTimerActivated = true;
			m_enabledTimer = args.TimeElapsed;
		}

		/// <summary>
		/// Plays the enable animation at a specified point of the animation.
		/// </summary>
		/// <param name="timeElapsed">Specified animation point.</param>
		private void playEnableAnimation(float timeElapsed)
		{
			TrackEntry t = SelectedBody.state.SetAnimation(0, POP_ANIMATION, false);
			// Setting TrackTime seeks into Pop, so a warning received late, or a body shown
			// mid-animation, jumps ahead instead of restarting.
			t.TrackTime = timeElapsed;
			SelectedBody.state.AddAnimation(0, STATIC_ON_ANIMATION, true, 0f);
		}

		/// <summary>
		/// Called on disabled warning.
		/// </summary>
		/// <param name="source">Source.</param>
		/// <param name="args">Arguments.</param>
		private void onDisabledWarning(SequencerItem source, SequencerItem.DisabledEventArgs args)
		{
			// Play animation only if the selected body is visible.
			if (m_selectedBodyGo.activeSelf)
			{
				playDisableAnimation(args.TimeElapsed);
			}

			// Set disabled timer.
			m_enabledTimerActivated = false;
			m_disabledTimerActivated = true;
			m_disabledTimer = args.TimeElapsed;
		}

		/// <summary>
		/// Plays the disable animation at a specified point of the animation.
		/// </summary>
		/// <param name="timeElapsed">Specified animation point.</param>
		private void playDisableAnimation(float timeElapsed)
		{
			TrackEntry t = SelectedBody.state.SetAnimation(0, DEPOP_ANIMATION, false);
			t.TrackTime = timeElapsed;
			SelectedBody.state.AddAnimation(0, STATIC_OFF_ANIMATION, true, 0f);
		}

		/// <summary>
		/// Called with an event callback during animation.
		/// </summary>
		/// <param name="trackEntry">Track entry.</param>
		/// <param name="e">Event data.</param>
		private void OnAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			// Event names are matched exactly against the names keyed in the Spine animation.
			if (e.Data.Name == DAMAGES_ENABLED_EVENT)
			{
				PopEmitter.Play();
				LethalObstacle.enabled = true;
			}
			else if (e.Data.Name == DAMAGES_DISABLED_EVENT)
			{    
				LethalObstacle.enabled = false;
			}
		}
	}
}
