/*
 * Plays a CinemaDirector cutscene once its preparations finish. Starting raises a cutscene pause
 * that this action itself ignores and listens for level changes. It then moves targeted actors to
 * their start positions, asks the player for a needed aegis and waits for airborne, spawned
 * gravity actors to land; camera translation and zoom are optional. Each completion calls
 * CheckCutsceneStart, which fires CutSceneStart and plays the cutscene when nothing is pending,
 * and the cutscene's end stops the action. Stopping removes handlers, stops the cutscene, resets
 * the forced camera mode, applies end camera settings if enabled and ends the pause.
 */
namespace Pankapu
{
	using System;
	using System.Collections.Generic;
	using CinemaDirector;
	using static Helper.Math;
	using UnityEngine;

	public class CutSceneAction : AbstractAction
	{

		#region Variables

		/// <summary>
		/// The three enable flags gate the start translation, the start zoom and the end camera
		/// settings.
		/// </summary>
		public bool CameraStartPositionEnabled;
		public bool CameraStartZoomEnabled;
		public bool CameraEndInfoEnabled;

		////////////////////////
		// Private Attributes
		////////////////////////
		
		private int m_actorMoveToTargetPositionCount;
		/// <summary>
		/// Number of actors still expected to land before the cutscene may play.
		/// </summary>
		private int m_actorWaitGroundLeft;
		/// <summary>
		/// True while the player must still reach the needed aegis; Run polls it.
		/// </summary>
		private bool m_waitForAegis;
		private bool m_cutSceneFinished;

		private CameraTranslationAction m_cameraTranslationAction;
		private CameraForcedZoomAction m_cameraForcedZoomAction;

		/// <summary>
		/// One pause per action instance, started in StartImpl and stopped last in StopImpl.
		/// </summary>
		private PauseAction m_pauseAction = new PauseAction();
		
		////////////////////////
		// Public Properties
		////////////////////////

		public override EActionType Type { get { return EActionType.CutScene; } }
		public override bool IsInstant { get { return false; } }
		
		public Cutscene Cutscene { get; set; }
		public bool BlackbarsEnabled { get; set; }
		public Vector2 CameraStartPosition = Vector2.zero;
		public EEasingType CameraStartPositionEasing = EEasingType.CubicOut;
		public float CameraStartPositionSpeed = 5f;
		public float CameraStartZoom = 1f;
		public bool DisableForcedZoomAtEnd { get; set; }

		public CameraInfo CameraEndInfo = new CameraInfo();

		/// <summary>
		/// Keyed by actor, so each actor has at most one entry; the start and end events get this
		/// same dictionary instance, not a copy.
		/// </summary>
		private Dictionary<Actor, TargetedActorInfo> m_targetedActors = new Dictionary<Actor, TargetedActorInfo>();
		public Dictionary<Actor, TargetedActorInfo> TargetedActors { get { return m_targetedActors; } }

		private List<Actor> m_actorWaitGround = new List<Actor>();

		////////////////////////
		// Other Declarations
		////////////////////////
		
		[Serializable]
		public class CameraInfo
		{
			public Transform CameraTarget;
			public Vector2 FixedPosition;
			public bool IgnoreLImits;
			public GameCamera.ECameraType Mode = GameCamera.ECameraType.Box;
		}

		public class TargetedActorInfo
		{
			public TargetedActorInfo(bool pSetStartPosition, Vector3 pStartPosition, EAegisType pAegisNeeded = EAegisType.Undefined, bool pMustBeGrounded = true)
			{
				this.SetStartPosition = pSetStartPosition;
				this.StartPosition = pStartPosition;
				this.AegisNeeded = pAegisNeeded;
				this.MustBeGrounded = pMustBeGrounded;
			}
			public bool SetStartPosition { get; set; }
			public Vector3 StartPosition { get; set; }
			public EAegisType AegisNeeded { get; set; }
			public bool MustBeGrounded { get; set; }
		}

		#endregion //Variables


		#region Public Methods

		public CutSceneAction()
		{
			// Forced zoom is removed at stop unless a caller turns this off.
			this.DisableForcedZoomAtEnd = true;
			m_pauseAction.PauseType = EPauseType.CutScene;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			CutSceneStartEvent evt = new CutSceneStartEvent();
			evt.BlackbarsEnabled = this.BlackbarsEnabled;
			evt.TargetedActors = TargetedActors;
			this.StartEvents.Add(evt);
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();

			CutSceneEndEvent evt = new CutSceneEndEvent();
			evt.TargetedActors = TargetedActors;
			evt.BlackbarsEnabled = BlackbarsEnabled;
			this.StopEvents.Add(evt);
		}

		protected override void StartImpl()
		{
			base.StartImpl();

			// Neither the level loading pause nor its own cutscene pause may freeze this action, so it
			// can still receive LevelChange and stop, and still see the needed aegis in Run.
			this.AffectedByPause &= ~(EPauseType.LevelLoading | EPauseType.CutScene);

			EventDispatcher.Singleton.addEventHandler(EEventType.LevelChange, EventDispatcher.EPriority.Condition, this.onLevelChangeEventHandler); 

			m_pauseAction.Start();

			m_waitForAegis = false;
			m_actorMoveToTargetPositionCount = 0;
			m_actorWaitGroundLeft = 1;
			m_actorWaitGround.Clear();
			///////////////////////////////
			// sets the targeted actor positions
			///////////////////////////////
			foreach (KeyValuePair<Actor, TargetedActorInfo> pair in TargetedActors)
			{
				TargetedActorInfo info = pair.Value;
				MovableActor movable = pair.Key as MovableActor;
				// Entries whose key is not a MovableActor are skipped entirely.
				if (movable)
				{
					if (info.SetStartPosition)
					{
						++m_actorMoveToTargetPositionCount;
						ActorMoveToTargetPositionAction actorMovingAction = new ActorMoveToTargetPositionAction();
						actorMovingAction.Target = movable;
						actorMovingAction.Destination = info.StartPosition;
						// Each move decrements the pending count when it stops, which may let the
						// cutscene begin.
						actorMovingAction.OnStopped += OnActorMoveToTargetPositionStopped;
						actorMovingAction.Start();
					}
					Player player = Player.Singleton;
					if (movable == player && info.AegisNeeded != EAegisType.Undefined)
					{
						// The action also waits when the aegis already matches but the player is
						// still in the middle of changing aegis.
						if (info.AegisNeeded != player.CurrentAegis.AegisType
							|| player.IsChangingAegis)
						{
							m_waitForAegis = true;
							player.SelectAegis(info.AegisNeeded, false);
						}
					}

					if (info.MustBeGrounded)
					{
						if (movable.Behaviour.Type == AbstractActorMovementBehaviour.EType.Gravity)
						{
							if (!movable.IsGrounded)
							{
								// Actors that have neither spawned nor are spawning are not waited
								// for.
								if (movable.HasSpawned || movable.IsSpawning)
								{
									m_actorWaitGround.Add(movable);
								}
							}
						}
					}
				}
			}
			// Counter holds a non-zero value during the loop so callbacks from the actions started
			// above cannot start the cutscene early; its real value is set here.
			m_actorWaitGroundLeft = m_actorWaitGround.Count;

			// Ground changes are only listened to when at least one actor must land.
			if (m_actorWaitGroundLeft > 0)
			{
				EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
			}

			///////////////////////////////
			// sets the effects
			///////////////////////////////
			// start camera position
			if (CameraStartPositionEnabled
				&& CameraStartPosition != (Vector2)InSceneSingleton<GameManager>.Singleton.MainCamera.Position)
			{
				if (m_cameraTranslationAction == null)
				{
					m_cameraTranslationAction = new CameraTranslationAction();
				}
				m_cameraTranslationAction.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
				m_cameraTranslationAction.Destination = CameraStartPosition;
				m_cameraTranslationAction.EasingType = CameraStartPositionEasing;
				m_cameraTranslationAction.Speed = CameraStartPositionSpeed;
				// Removing before adding keeps a single subscription when the same action object
				// is started again.
				m_cameraTranslationAction.OnStopped -= OnCameraStartTranslationStopped;
				m_cameraTranslationAction.OnStopped += OnCameraStartTranslationStopped;
				m_cameraTranslationAction.Start();
			}

			// start camera zoom
			if (CameraStartZoomEnabled
				&& CameraStartZoom != InSceneSingleton<GameManager>.Singleton.MainCamera.AppliedZoom)
			{
				if (m_cameraForcedZoomAction == null)
				{
					m_cameraForcedZoomAction = new CameraForcedZoomAction();
				}
				m_cameraForcedZoomAction.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
				m_cameraForcedZoomAction.Zoom = CameraStartZoom;
				// Zoom speed and easing are fixed here; only the target zoom comes from the
				// caller.
				m_cameraForcedZoomAction.Speed = 0.25f;
				m_cameraForcedZoomAction.Easing = EEasingType.CubicOut;
				m_cameraForcedZoomAction.OnStopped -= onCameraZoomStopped;
				m_cameraForcedZoomAction.OnStopped += onCameraZoomStopped;
				m_cameraForcedZoomAction.Start();
			}
			
			m_cutSceneFinished = false;
			// Called directly for the case where nothing is pending: with no targeted actors and
			// no camera effects, the cutscene starts right away.
			this.CheckCutsceneStart();
		}

		public override void Run()
		{
			base.Run();

			// SelectAegis is requested again on every frame until the player's aegis equals the
			// needed one; then the wait ends and the start is rechecked.
			if (m_waitForAegis)
			{
				TargetedActorInfo info;
				Player player = Player.Singleton;
				if (TargetedActors.TryGetValue(player, out info))
				{
					if (player.CurrentAegis.AegisType == info.AegisNeeded)
					{
						m_waitForAegis = false;
						CheckCutsceneStart();
					}
					else
					{
						player.SelectAegis(info.AegisNeeded, false);
					}
				}
			}
		}

		public event EventHandler CutSceneStart;
		
		
		#endregion //Method

		#region Private Methods
		
		private void OnCameraStartTranslationStopped(object sender, EventArgs e)
		{
			CheckCutsceneStart();
		}

		private void onCameraZoomStopped(object sender, EventArgs e)
		{
			CheckCutsceneStart();
		}

		private void OnActorMoveToTargetPositionStopped(object sender, EventArgs e)
		{
			m_actorMoveToTargetPositionCount--;
			CheckCutsceneStart();
		}

		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent evt = args.Event as GroundChangeEvent;
			Actor actor = evt.Target as Actor;
			// Only the landing of an actor still on the wait list counts, and removing it first
			// means each actor lowers the counter once.
			if (actor && actor.IsGrounded && m_actorWaitGround.Contains(actor))
			{
				m_actorWaitGround.Remove(actor);
				m_actorWaitGroundLeft--;
				this.CheckCutsceneStart();
			}
		}

		private System.EventArgs m_cutsceneStartEventArgs = new System.EventArgs();

		/// <summary>
		/// Example: two moves and a camera translation are pending. The first move stopping leaves
		/// a count of 1. The second makes it 0, but the translation still runs. When the
		/// translation stops, all checks pass and the cutscene plays.
		/// </summary>
		private void CheckCutsceneStart()
		{
			///////////////////////////////
			// if all other effects are finished, start the cutscene
			///////////////////////////////
			if (m_actorMoveToTargetPositionCount == 0
				&& m_actorWaitGroundLeft == 0
				&& !m_waitForAegis
				)
			{
				if (m_cameraTranslationAction == null
				    || !m_cameraTranslationAction.IsRunning)
				{
					if (m_cameraForcedZoomAction == null
					    || !m_cameraForcedZoomAction.IsRunning)
					{
						if (CutSceneStart != null)
						{
							CutSceneStart(this, m_cutsceneStartEventArgs);
						}


						if (this.Cutscene)
						{
							// The finished handler is subscribed each time a play begins.
							this.Cutscene.CutsceneFinished += OnCutsceneFinished;
							this.Cutscene.Play();
						}
					}
				}
			}
		}

		private void OnCutsceneFinished(object sender, CutsceneEventArgs e)
		{
			this.Stop();
		}

		protected override void StopImpl()
		{
			base.StopImpl();

			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelChange, EventDispatcher.EPriority.Condition, onLevelChangeEventHandler);

			if (m_actorWaitGround.Count > 0)
			{
				EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
			}

			if (!m_cutSceneFinished)
			{
				if (this.Cutscene)
				{
					this.Cutscene.Stop();
				}
			}
			// Camera cleanup is skipped when no GameManager or main camera exists.
			if (InSceneSingleton<GameManager>.Singleton
				&& InSceneSingleton<GameManager>.Singleton.MainCamera)
			{
				// remove zoom
				if (DisableForcedZoomAtEnd)
				{
					InSceneSingleton<GameManager>.Singleton.MainCamera.DisableForcedZoom();
				}
				InSceneSingleton<GameManager>.Singleton.MainCamera.ForcedModeEnabled = false;
				// set camera end position
				if (CameraEndInfoEnabled)
				{
					InSceneSingleton<GameManager>.Singleton.MainCamera.IgnoreLimits = CameraEndInfo.IgnoreLImits;
					InSceneSingleton<GameManager>.Singleton.MainCamera.CameraType = CameraEndInfo.Mode;
					InSceneSingleton<GameManager>.Singleton.MainCamera.Target = CameraEndInfo.CameraTarget;
					// A camera target takes priority: its current world position becomes the fixed
					// position, and FixedPosition is used only without a target.
					InSceneSingleton<GameManager>.Singleton.MainCamera.FixedPosition = CameraEndInfo.CameraTarget ? (Vector2)CameraEndInfo.CameraTarget.position : CameraEndInfo.FixedPosition;
				}
			}
			
			m_pauseAction.Stop();
		}
		private void onLevelChangeEventHandler(PankapuEventArgs args)
		{
			this.Stop();
		}

		#endregion // Others Methods
	}
}
