/*
 * Turns a group of actors on and off depending on whether zones around this element overlap the
 * main camera's view. Every late frame it computes the camera's world rectangle, shared by all
 * activators, then tests the activation zone while any actors are disabled and the deactivation
 * zone while any are enabled. The ActorsActivated setter moves ActorInfo entries between the
 * disabled and enabled lists, and SetActorState toggles their components and starts a spawn on
 * first activation. Cutscene events limit activation to targeted actors and suspend deactivation;
 * Awake and OnDisable rebuild the disabled list from the inspector lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Helper = Pankapu.Helper;
using Math   = Pankapu.Helper.Math;

namespace Pankapu
{
	public class ActorActivator : GameElement
	{

		#region Member

		// configuration

		public bool AutoActivation = true;
		/// <summary>
		/// When set, activating actors while AutoActivation is off starts a timer, and after
		/// ResetAutoActivationDuration seconds AutoActivation is switched back on.
		/// </summary>
		public bool ResetAutoActivation;
		public float ResetAutoActivationDuration = 10.0f;

		public bool DelayControllerActivation;
		public float DelayControllerActivationDuration = 2.0f;

		/// <summary>
		/// Local rectangles converted to world space around this element. With these defaults both
		/// share an origin and the deactivation zone is larger, so it still overlaps the camera
		/// while the activation zone does and freshly enabled actors are not disabled in the same
		/// frame.
		/// </summary>
		public Rect ActivationZone       = new Rect(0.0f, 0.0f, 10.0f,  10.0f);
		public Rect DeactivationZone     = new Rect(0.0f, 0.0f, 60.0f,  40.0f);

		/// <summary>
		/// Actors, Behaviours, Animators and Controllers are parallel lists read by the same index;
		/// each of the other three needs at least Actors.Count entries or Awake and OnDisable
		/// throw.
		/// </summary>
		public List<Actor> Actors = new List<Actor>();

		public bool ActivateBehaviour = true;
		public List<AbstractActorMovementBehaviour> Behaviours = new List<AbstractActorMovementBehaviour>();

		public List<ActorAnimator> Animators = new List<ActorAnimator>();

		public bool ActivateController = true;
		public List<ActorController> Controllers = new List<ActorController>();

		public bool WarpToGround = true;

		public bool InstantSpawn = true;
		public string SpawnID = string.Empty;
		/// <summary>
		/// Actors spawn where they currently stand; SetSpawnPosition moves only x and y of the
		/// matching actor and keeps its depth.
		/// </summary>
		public Vector3 GetSpawnPosition(Actor actor)
		{
			return actor.Position;
		}
		public void SetSpawnPosition(Actor actor, Vector3 value)
		{
			for (int i = 0; i < Actors.Count; i++)
			{
				Actor temp = Actors[i];
				if (temp == actor)
				{
					temp.Position = new Vector3(value.x, value.y, temp.Position.z);
				}
			}
		}

		/// <summary>
		/// Every ActorInfo lives in exactly one of these lists at a time.
		/// </summary>
		private List<ActorInfo> m_disabledActors = new List<ActorInfo>();
		private List<ActorInfo> m_enabledActors  = new List<ActorInfo>();

		private bool    m_resetAutoActivationTimerEnabled;
		private float   m_resetAutoActivationTimer;
		/// <summary>
		/// World rectangles are recomputed only when x or y moved or none exists yet; changes in z
		/// alone reuse the cached rectangle.
		/// </summary>
		private Vector3 m_activationPreviousPosition;
		private bool    m_hasActivationWorldRect;
		private Rect    m_activationWorldRect;
		private Vector3 m_deactivationPreviousPosition;
		private bool    m_hasDeactivationWorldRect;
		private Rect    m_deactivationWorldRect;
		private bool    m_cutSceneStarted;
		/// <summary>
		/// Static so the camera rectangle is built once per frame by whichever activator runs
		/// first, then reused by the rest.
		/// </summary>
		private static Rect s_mainCameraRectCached;
		private static int s_cameraRectCacheFrame = -1;

		#endregion

		#region AbstractGameElement

		protected override void Awake()
		{
			base.Awake();

			for (int i = 0; i < Actors.Count; i++)
			{
				m_disabledActors.Add(new ActorInfo(
					Actors[i],
					Behaviours[i],
					Animators[i],
					Controllers[i])
				);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Display, OnCutSceneStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneEnd, EventDispatcher.EPriority.Display, OnCutSceneEndEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Display, OnCutSceneStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneEnd, EventDispatcher.EPriority.Display, OnCutSceneEndEventHandler);

			ActorsActivated = false;
			m_cutSceneStarted = false;
			m_disabledActors.Clear();

			for (int i = 0; i < Actors.Count; i++)
			{
				m_disabledActors.Add(new ActorInfo(
					Actors[i],
					Behaviours[i],
					Animators[i],
					Controllers[i])
				);
			}

			m_enabledActors.Clear();
		}

		public override bool HasLateRun
		{
			get 
			{
				return true;
			}
		}

		public override void LateRun()
		{
			base.LateRun();

			// While AutoActivation is off, no zone checks happen and only the reset timer below
			// can advance.
			if (AutoActivation && Time.frameCount != 0)
			{
				if (s_cameraRectCacheFrame != Time.frameCount)
				{
					Camera  mainCamera      = m_gameManagerCached.MainCamera.Camera;
					Transform cameraTransform = m_gameManagerCached.MainCamera.CachedTransform;
					
					Vector3 position           = cameraTransform.position;
					// For example, orthographicSize 5 and aspect 16/9 give height 10 and width
					// about 17.78, so the rectangle starts 8.89 left of and 5 below the camera.
					float   orthographicHeight = mainCamera.orthographicSize * 2.0f;
					float   orthographicWidth  = orthographicHeight * mainCamera.aspect;
					
					s_mainCameraRectCached = new Rect(position.x - (orthographicWidth / 2.0f),
													  position.y - (mainCamera.orthographicSize),
													  orthographicWidth,
													  orthographicHeight);

					s_cameraRectCacheFrame = Time.frameCount;
				}

				if (m_disabledActors.Count > 0)
				{
					//We only check for activation if they're any disabled actors
					Vector3 position = m_transform.position;
					if (position.x != m_activationPreviousPosition.x ||
					    position.y != m_activationPreviousPosition.y ||
					    false == m_hasActivationWorldRect)
					{
						m_activationWorldRect        = Math.ConvertFromLocalToWorldSpace(CachedTransform, ActivationZone, true);
						m_activationPreviousPosition = position;
						m_hasActivationWorldRect     = true;
					}

					if (m_activationWorldRect.Overlaps(s_mainCameraRectCached))
					{
						ActorsActivated = true;
					}
				}
				// Deactivation is skipped during a cutscene so actors it uses are not disabled
				// when off screen.
				if (m_enabledActors.Count > 0 && m_cutSceneStarted == false)
				{
					//We only check for deactivation if they're any enabled actors
					Vector3 position = m_transform.position;
					if (position.x != m_deactivationPreviousPosition.x ||
					    position.y != m_deactivationPreviousPosition.y ||
					    false == m_hasDeactivationWorldRect)
					{
						m_deactivationWorldRect        = Math.ConvertFromLocalToWorldSpace(CachedTransform, DeactivationZone, true);
						m_deactivationPreviousPosition = position;
						m_hasDeactivationWorldRect     = true;
					}

					if (m_deactivationWorldRect.Overlaps(s_mainCameraRectCached) == false)
					{
						ActorsActivated = false;
					}
				}
			}
			else if (m_resetAutoActivationTimerEnabled)
			{
				// Once the accumulated time exceeds the duration, zone checks resume from the next
				// LateRun.
				m_resetAutoActivationTimer += Time.deltaTime;
				if (m_resetAutoActivationTimer > ResetAutoActivationDuration)
				{
					m_resetAutoActivationTimerEnabled = false;
					AutoActivation = true;
				}
			}
		}

		#endregion

		#region IEnableable

		/// <summary>
		/// Write-only. True enables disabled actors, only those targeted by a running cutscene;
		/// false disables every enabled actor. Both loops run backwards so RemoveAt does not skip
		/// entries.
		/// </summary>
		public bool ActorsActivated
		{
			set
			{
				if (value)
				{
					// While a cutscene runs, only the actors targeted by it are enabled
					for (int i = m_disabledActors.Count - 1; i >= 0; i--)
					{
						ActorInfo info = m_disabledActors[i];

						if ((m_cutSceneStarted == false) || 
						   ((m_cutSceneStarted == true) && (info.TargetedByCutScene)))
						{
							SetActorState(info, true);
							m_enabledActors.Add(info);
							m_disabledActors.RemoveAt(i);
						}
					}

					// The timer restarts on every true assignment while AutoActivation is off,
					// even if no actor was moved.
					if (AutoActivation == false && ResetAutoActivation)
					{
						m_resetAutoActivationTimerEnabled = true;
						m_resetAutoActivationTimer        = 0.0f;
					}
				}
				else
				{
					for (int i = m_enabledActors.Count - 1; i >= 0; i--)
					{
						ActorInfo info = m_enabledActors[i];

						SetActorState(info, false);
						m_disabledActors.Add(info);
						m_enabledActors.RemoveAt(i);
					}
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Actor and Animator are always toggled; Behaviour and Controller only when their flags
		/// allow. The controller delay is assigned before enabling so it applies to this
		/// activation.
		/// </summary>
		public void SetActorState(ActorInfo info, bool activated)
		{
			info.Actor.enabled    = activated;
			info.Animator.enabled = activated;
			
			if (ActivateBehaviour)
			{
				info.Behaviour.enabled = activated;
			}
			if (ActivateController)
			{
				info.Controller.DelayDuration = DelayControllerActivation ? DelayControllerActivationDuration : 0.0f;
				info.Controller.enabled = activated;
			}

			// Spawns only once per actor: later activations find HasSpawned or IsSpawning true and
			// skip.
			if (activated && info.Actor.HasSpawned == false && info.Actor.IsSpawning == false)
			{
				// A pooled action is taken, configured with this activator's spawn settings, and
				// started.
				SpawnAction action = ActionPool<SpawnAction>.GetAction();
				action.Target       = info.Actor;
				action.InstantSpawn = InstantSpawn;
				action.LookupSpawnID = SpawnID;
				action.WarpToGround = WarpToGround;
				action.Position     = GetSpawnPosition(info.Actor);
				action.Start();
			}
		}

		#endregion

		#region CutScene

		/// <summary>
		/// Only actors still disabled are marked; TargetedByCutScene stays set until OnDisable
		/// rebuilds fresh ActorInfo entries.
		/// </summary>
		private void OnCutSceneStartEventHandler(PankapuEventArgs args)
		{
			CutSceneStartEvent ev = args.Event as CutSceneStartEvent;

			m_cutSceneStarted = true;

			for (int i = 0; i < m_disabledActors.Count; i++)
			{
				ActorInfo info = m_disabledActors[i];
				if (ev.TargetedActors.ContainsKey(info.Actor))
				{
					info.TargetedByCutScene = true;
				}
			}
		}

		/// <summary>
		/// Clearing the flag lets the next LateRun resume deactivation and unrestricted activation.
		/// </summary>
		private void OnCutSceneEndEventHandler(PankapuEventArgs args)
		{
			m_cutSceneStarted = false;
		}

		#endregion

		#region ActorInfo

		/// <summary>
		/// Bundles one actor with the behaviour, animator and controller taken from the same index.
		/// </summary>
		public class ActorInfo
		{
			public Actor Actor;
			public AbstractActorMovementBehaviour Behaviour;
			public ActorAnimator Animator;
			public ActorController Controller;

			public bool TargetedByCutScene;

			public ActorInfo(Actor actor,
							 AbstractActorMovementBehaviour behaviour,
							 ActorAnimator animator,
							 ActorController controller)
			{
				Actor      = actor;
				Behaviour  = behaviour;
				Animator   = animator;
				Controller = controller;
			}
		}

		#endregion
	}
}
