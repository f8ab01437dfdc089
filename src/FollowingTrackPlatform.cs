/*
 * Moves a ground along a track through its TrackFollower in PhysicPreRun, adding PositionOffset,
 * while both the track and the platform are active. With GroundActiveTrigger set, GroundChange
 * events re-evaluate the grounded elements to switch IsActive. AegisChangeApply events do the same
 * when GroundActiveAegis is set. When an element interacting with platforms leaves it empty, a
 * countdown starts. After ResetTimer, the countdown deactivates the platform and returns it to the
 * track start, blinking the renderer during its last three seconds. The follower's EndReached
 * event can stop that countdown or disable the object.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class FollowingTrackPlatform
			: MovingGround
	{
		public TrackFollower Follower;
		public bool IsActive = true;
		public bool GroundActiveTrigger;

		// Aegis
		public EAegisType GroundActiveAegis;

		public float ResetTimer = 5f;
		public SpriteRenderer Renderer;
		public bool StopResetTimerAtEnd;
		public bool DestroyAtEnd;

		protected bool m_resetTimerEnabled;
		private float m_resetTimerProgress;

		public Vector3 PositionOffset { get; set; }

		protected override void Awake()
		{
			base.Awake();
			// Subscribed once in Awake rather than per enable, so the handler stays attached
			// across disable and enable.
			Follower.EndReached += this.EndReachendEventHandler;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Follower = null;
			this.Renderer = null;
		}

		/// <summary>
		/// Only clears the reset countdown; the follower is set up separately.
		/// </summary>
		public void Initialize()
		{
			m_resetTimerEnabled = false;
			m_resetTimerProgress = 0f;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (this.GroundActiveTrigger)
			{
				EventDispatcher
					.Singleton
					.addEventHandler(
						EEventType.GroundChange,
						EventDispatcher.EPriority.Condition,
						this.OnGroundChangeEventHandler
					);

				// Aegis - start
				if (GroundActiveAegis != EAegisType.Undefined)
				{
					EventDispatcher
					   .Singleton
					   .addEventHandler(
						   EEventType.AegisChangeApply,
						   EventDispatcher.EPriority.Condition,
						   this.onAegisChangeApplyEventHandler
					   );
				}
				// Aegis - end
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			if (this.GroundActiveTrigger)
			{
				EventDispatcher
					.Singleton
					.removeEventHandler(
						EEventType.GroundChange,
						EventDispatcher.EPriority.Condition,
						this.OnGroundChangeEventHandler
					);

				// Aegis - start
				if (GroundActiveAegis != EAegisType.Undefined)
				{
					EventDispatcher
					   .Singleton
					   .removeEventHandler(
						   EEventType.AegisChangeApply,
						   EventDispatcher.EPriority.Condition,
						   this.onAegisChangeApplyEventHandler
					   );
				}
				// Aegis - end
			}
		}

		#region Inherited member(s)

		public override bool HasPhysicPreRun
		{
			get{ return true; }
		}

		public override void PhysicPreRun()
		{
			base.PhysicPreRun();

			if (m_resetTimerEnabled)
			{
				m_resetTimerProgress += Time.deltaTime;
				var timerRemaining = ResetTimer - m_resetTimerProgress;
				if (timerRemaining <= 3f)
				{
					// Blinks every 0.1 seconds. With 2.95 seconds left, Floor(29.5) is 29, which
					// is odd, so the sprite shows; at 2.85 it is 28 and the sprite is hidden.
					Renderer.enabled = Mathf.Floor(timerRemaining / 0.1f) % 2f == 1f;
				}
				if (m_resetTimerProgress > ResetTimer)
				{
					this.IsActive = false;
					// Places the platform at the start with a zero time step; IsActive is false,
					// so it waits there until something reactivates it.
					Follower.SetAtInitialPosition();
					Position = Follower.ComputePosition(0f) + this.PositionOffset;
					Renderer.enabled = true;
					m_resetTimerEnabled = false;
				}
			}

			if (Follower.Track.IsActive && this.IsActive)
			{
				Position = Follower.ComputePosition(Time.deltaTime) + this.PositionOffset;
			}
		}

		#endregion

		#region Aegis
		private void onAegisChangeApplyEventHandler(PankapuEventArgs args)
		{
			var aegisChangeApplyEvent = args.Event as AegisChangeApplyEvent;
			this.checkGroundActiveTrigger(aegisChangeApplyEvent.Target, null);
		}
		#endregion

		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			var groundControlEvent = args.Event as GroundChangeEvent;

			this.checkGroundActiveTrigger(groundControlEvent.Target, groundControlEvent.PreviousGround);
		}

		private void checkGroundActiveTrigger(IGroundedGameElement element, GameObject previousGround)
		{           
			bool activate = false;
			// Stops at the first grounded element that qualifies. With an aegis filter, an element
			// counts only if it is an IAegisActor whose current aegis equals GroundActiveAegis.
			for (int i = 0; i < m_groundedElements.Count; ++i)
			{
				var actor = m_groundedElements[i];
				if (actor.InteractWithPlatforms)
				{
					// Aegis - start
					if (this.GroundActiveAegis != EAegisType.Undefined)
					{
						var aegisActor = actor as IAegisActor;
						if (aegisActor != null)
						{
							activate = (aegisActor.CurrentAegisType == GroundActiveAegis);
						}
					}
					else
					{
						activate = true;
					}
					// Aegis - end
				}

				if (activate)
				{
					break;
				}
			}

			if (activate)
			{
				this.IsActive = true;
			}
			else if (this.GroundActiveAegis != EAegisType.Undefined)
			{
				this.IsActive = false;
			}

			if (m_resetTimerEnabled)
			{
				// Any grounded element cancels a running countdown and makes the sprite visible
				// again.
				m_resetTimerEnabled = m_groundedElements.Count == 0;
				if (!m_resetTimerEnabled)
				{
					Renderer.enabled = true;
				}
			}

			// The countdown starts only when the element leaving this ground interacts with
			// platforms and leaves it empty; a ResetTimer of zero or less never starts it.
			if (previousGround == this.gameObject && element.InteractWithPlatforms && ResetTimer > 0f)
			{
				if (m_groundedElements.Count == 0f && !m_resetTimerEnabled)
				{
					m_resetTimerEnabled = true;
					m_resetTimerProgress = 0f;
				}
			}
		}

		private void EndReachendEventHandler(object sender, EventArgs e)
		{
			if (StopResetTimerAtEnd)
			{
				m_resetTimerEnabled = false;
			}

			if (DestroyAtEnd)
			{
				this.IsActive = false;
				this.destroyImpl();
			}
		}

		/// <summary>
		/// Virtual so subclasses can change how a platform is removed at the end of the track; by
		/// default the GameObject is deactivated.
		/// </summary>
		protected virtual void destroyImpl()
		{
			gameObject.SetActive(false);
		}
	}
}
