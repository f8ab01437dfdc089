/*
 * Moves a ground along a TrackDeprecated graph of points and edges without a separate follower.
 * Each edge is covered under constant acceleration between its source and destination speeds over
 * the edge's duration. Destination points can add a pause. SelectNextEdge then picks a connected
 * edge, reverses direction, disables the object or reports that the platform must stop.
 * GroundActiveTrigger lets a landing element start the platform, and while it is active with
 * nothing grounded, a reset countdown blinks the sprite and returns it to the start.
 * SetCurrentEdge fills the edge state that UpdatePosition reads, so an edge must be set before the
 * first position update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	[RequireComponent(typeof(Collider2D))]
	[AddComponentMenu("")]
	[Obsolete("Use FollowingTrackPlatform instead")]
	public class FollowingTrackPlatformDeprecated
		: MovingGround 
	{
		public bool IsActive = true;
		public TrackDeprecated Path;
		public bool GoForward = true;
		public bool ReverseDirectionAtEnd = true;

		public bool GroundActiveTrigger;
		public float ResetTimer = 5f;
		public SpriteRenderer Renderer;
		public bool DestroyAtEnd;

		public int StartEdge;
		public float StartEdgeDistanceProgress;

		protected TrackDeprecated.Edge m_currentEdge;
		protected int m_currentEdgeIndex;

		protected TrackDeprecated.Point m_sourcePoint;
		protected int m_sourcePointIndex;

		protected TrackDeprecated.Point m_destinationPoint;
		protected int m_destinationPointIndex;
		protected float m_positionTimer;
		protected float m_duration;

		private float m_startSpeed;
		private float m_endSpeed;

		protected bool m_pauseEnabled;
		protected float m_pauseTimer;
		protected float m_pauseDuration;

		private float m_resetTimerProgress;

		public List<TrackDeprecated.Point> Points { get { return this.Path.Points; } }
		public List<TrackDeprecated.Edge> Edges { get { return this.Path.Edges; } }
		#region Inherited member(s)

		protected override void Start()
		{
			base.Start();
			this.Initialize(0f);
		}

		
		public void Initialize(float timeElapsed)
		{
			m_pauseEnabled = false;

			this.SetCurrentEdge(StartEdge);
			if (GoForward)
			{
				// The timer measures time along the edge. Going backward, the progress fraction is
				// mirrored: 0.25 with Duration 4 gives 1 forward and (1 - 0.25) * 4 = 3 backward.
				m_positionTimer = StartEdgeDistanceProgress * m_currentEdge.Duration;
			}
			else
			{
				m_positionTimer = (1f - StartEdgeDistanceProgress) * m_currentEdge.Duration;
			}

			// timeElapsed lets a platform start as if it had already been moving for that long.
			m_positionTimer += timeElapsed;

			this.UpdatePosition();
		}

		private void SetAtInitialPosition()
		{
			this.Initialize(0f);
			this.UpdatePosition();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher
				.Singleton
				.addEventHandler(
					EEventType.GroundChange,
					EventDispatcher.EPriority.Condition,
					this.OnGroundChangeEventHandler
				);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher
				.Singleton
				.removeEventHandler(
					EEventType.GroundChange,
					EventDispatcher.EPriority.Condition,
					this.OnGroundChangeEventHandler
				);
		}

		public override bool HasPhysicPreRun
		{
			get{ return true; }
		}

		public override void PhysicPreRun()
		{
			base.PhysicPreRun();

			// An inactive platform does nothing here, including the reset countdown.
			if (!Path.IsActive || !IsActive)
			{
				return;
			}

			if(this.GroundActiveTrigger && this.ResetTimer > 0f)
			{
				// This countdown runs on every active frame with nobody on the ground, and a
				// single grounded element sets it back to zero.
				if (m_groundedElements.Count == 0)
				{
					m_resetTimerProgress += Time.deltaTime;
					var timerRemaining = ResetTimer - m_resetTimerProgress;
					if (timerRemaining <= 3f)
					{
						Renderer.enabled = Mathf.Floor(timerRemaining / 0.1f) % 2f == 1f;
					}
					if (m_resetTimerProgress > ResetTimer)
					{
						this.IsActive = false;
						this.SetAtInitialPosition();
						Renderer.enabled = true;
					}
				}
				else
				{
					Renderer.enabled = true;
					m_resetTimerProgress = 0f;
				}
			}

			m_pauseTimer += Time.deltaTime;
			m_positionTimer += Time.deltaTime;

			// On reaching the end of an edge, the destination's pause for the current direction is
			// looked up. A pause of zero skips straight to edge selection below.
			if(!m_pauseEnabled && m_positionTimer >= m_duration)
			{
				if (GoForward)
				{
					m_pauseDuration = m_destinationPoint.Pause;
				}
				else
				{
					m_pauseDuration = m_destinationPoint.PauseReverse;
				}

				m_pauseEnabled = m_pauseDuration > 0f;
				m_pauseTimer = 0f;
			}

			if(m_pauseEnabled)
			{
				if (m_pauseTimer >= m_pauseDuration)
				{
					if (this.SelectNextEdge())
					{
						// Time beyond the pause carries into the next edge; for example, a pause
						// of 1 with a pause timer of 1.02 starts the next edge at 0.02.
						m_positionTimer = m_pauseTimer - m_pauseDuration;
					}
					else
					{
						IsActive = false;
						m_positionTimer = m_duration;
					}
				}
				else
				{
					// Holds the platform at the end of the edge while the pause lasts.
					m_positionTimer = m_duration;
				}
			}
			
			if (!m_pauseEnabled)
			{
				// Loops so that a large time step can cross several short edges, carrying leftover
				// time forward. When no edge follows, the timer is pinned to the duration, which
				// ends the loop.
				while (m_positionTimer > m_duration)
				{
					m_positionTimer -= m_duration;

					if (!this.SelectNextEdge())
					{
						IsActive = false;
						m_positionTimer = m_duration;
					}
				}
			}

			this.UpdatePosition();
		}

		private void UpdatePosition()
		{
			// Distance under constant acceleration is s = v0*t + 0.5*a*t² with a = (v1 - v0) /
			// duration. For example, speeds 2 and 4 over 2 seconds give 2*2 + 0.5*1*4 = 8 at the
			// end. percent is that distance divided by the edge's Distance.
			var distanceProgress = m_startSpeed * m_positionTimer + 0.5f * ((m_endSpeed - m_startSpeed) / m_duration) * Mathf.Pow(m_positionTimer, 2);
			var percent = distanceProgress / m_currentEdge.Distance;
			Position = (Vector3)DisplayHelper.PixelPerfectRound(Path.Position + m_currentEdge.ComputePosition(percent, GoForward));
		}

		#endregion

		protected bool SelectNextEdge()
		{
			m_pauseEnabled = false;

			var index = -1;
			for (int i = 0; i < Edges.Count; ++i)
			{
				var edge = Edges[i];
				// Picks the first other edge that leaves the destination point in the travel
				// direction: one starting at Point1 when going forward, or at Point2 when going
				// backward.
				if (i != m_currentEdgeIndex && 
					((edge.Point1 == m_destinationPointIndex && GoForward) ||
					 (edge.Point2 == m_destinationPointIndex && !GoForward)))
				{
					index = i;

					break;
				}
			}

			// With no continuation, DestroyAtEnd takes precedence over ReverseDirectionAtEnd.
			// Reversing reuses the current edge in the other direction. If neither flag is set,
			// false is returned and the caller stops the platform.
			if (index == -1)
			{
				if (DestroyAtEnd)
				{
					gameObject.SetActive(false);
				}
				else if (ReverseDirectionAtEnd)
				{
					index = m_currentEdgeIndex;
					GoForward = !GoForward;
				}
			}

			if (index != -1)
			{
				SetCurrentEdge(index);

				return true;
			}

			return false;
		}

		protected void SetCurrentEdge(int index)
		{
			m_currentEdgeIndex = index;
			m_currentEdge = Edges[m_currentEdgeIndex];

			// Source and destination depend on both the travel direction and the edge's own
			// direction, so a OneTwo edge travelled backward runs from Point2 to Point1.
			if ((GoForward && m_currentEdge.Direction == TrackDeprecated.Edge.EDirection.OneTwo) ||
			    (!GoForward && m_currentEdge.Direction == TrackDeprecated.Edge.EDirection.TwoOne))
			{
				m_sourcePointIndex = m_currentEdge.Point1;
				m_destinationPointIndex = m_currentEdge.Point2;
			}
			else
			{
				m_sourcePointIndex = m_currentEdge.Point2;
				m_destinationPointIndex = m_currentEdge.Point1;
			}

			m_sourcePoint = Points[m_sourcePointIndex];
			m_destinationPoint = Points[m_destinationPointIndex];

			// Backward travel uses the reverse duration and the reverse speeds of the same points.
			if (GoForward)
			{
				m_duration = m_currentEdge.Duration;
				m_startSpeed = m_sourcePoint.Speed;
				m_endSpeed = m_destinationPoint.Speed;
			}
			else
			{
				m_duration = m_currentEdge.DurationReverse;
				m_startSpeed = m_sourcePoint.SpeedReverse;
				m_endSpeed = m_destinationPoint.SpeedReverse;
			}
		}

		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			var pushEvent = args.Event as GroundChangeEvent;
			if(this.GroundActiveTrigger && pushEvent.NewGround == this.gameObject)
			{
				this.IsActive = true;
			}
		}
	}
}
