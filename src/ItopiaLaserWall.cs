/*
 * Drives a laser wall that a sequence switches on and off, and that can also slide back and forth
 * or spin. Awake records StartPosition, hooks the sequence's enable and disable events, and
 * applies StartEnabled through IsEnabled. Start then calls updateSize, which lays out the body,
 * ends, balls and both colliders from Length, Mode and the offsets. Run pulses the body's height,
 * moves the wall across its length with a bounce at each limit, and turns Container around
 * RotationPoint. Movement positions and the rotation pivot both come from StartPosition rather
 * than the current Position.
 */
using UnityEngine;
using System;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class ItopiaLaserWall : SequencerItem
	{
		/// <summary>
		/// Horizontal lays the wall's length along local x and Vertical along local y; updateSize
		/// and RotationPoint both branch on it.
		/// </summary>
		public enum EMode
		{
			Horizontal,
			Vertical
		}
		
		/// <summary>
		/// The numeric values are used directly as signs that multiply the per-frame movement step.
		/// </summary>
		public enum EMovementDirection
		{
			Forward = 1,
			Backward = -1
		}

		/// <summary>
		/// Cast to int and multiplied into the rotation angle applied each frame.
		/// </summary>
		public enum ERotationDirection
		{
			Forward = 1,
			Backward = -1
		}

		/// <summary>
		/// Chooses the pivot returned by RotationPoint: the start position itself, or half of
		/// Length before or after it along the wall's axis.
		/// </summary>
		public enum ERotationOrigin
		{
			Center,
			Start,
			End
		}

		[Header("Diagonal")]
		public bool Diagonal;
		
		[Header("Movement")]
		public bool MovementEnabled;
		/// <summary>
		/// Filled by updateSize as the seconds one pass between the two movement offsets takes.
		/// </summary>
		[ReadOnly]
		public float MovementDuration;
		
		[Header("Rotation")]
		public bool RotationEnabled;
		public float StartRotation;
		public ERotationOrigin RotationOrigin;
		/// <summary>
		/// Seconds per full turn, 360 divided by RotationSpeed; at the default 22.5 degrees per
		/// second that is 16.
		/// </summary>
		[ReadOnly]
		public float RotationDuration;

		public float SnapUpOffset;
		public float SnapDownOffset;
		
		[Header("Elements")]
		public BoxCollider2D Collider;
		
		[Header("Body")]
		public Transform Body;
		public float BodyLengthOffset;
		[UnityEngine.Serialization.FormerlySerializedAs("BodyUp")]
		public Transform EndUp;
		[UnityEngine.Serialization.FormerlySerializedAs("BodyUpOffset")]
		public float EndUpOffset;
		[UnityEngine.Serialization.FormerlySerializedAs("BodyDown")]
		public Transform EndDown;
		[UnityEngine.Serialization.FormerlySerializedAs("BodyDownOffset")]
		public float EndDownOffset;
		public Transform BallUp;
		public Vector3 BallUpOffset;
		public Transform BallDown;
		public Vector3 BallDownOffset;
		public BoxCollider2D WallCollider;

		[Header("LethalZone")]
		public LethalZone LethalZone;
		
		[Header("Container")]
		public Transform Container;
		
		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter SpawnEmitter;
		public FMODUnity.StudioEventEmitter LoopEmitter;
		public FMODUnity.StudioEventEmitter DespawnEmitter;
		
		public EMode Mode = EMode.Vertical;
		public bool StartEnabled = true;
		[UnityEngine.Serialization.FormerlySerializedAs("Size")]
		public float Length = 5;
		public float Width = 1;
		public float DiagonalAngle = 45;
		public float MovementSpeed = 2;
		/// <summary>
		/// Movement limits are offsets from StartPosition. With the defaults the wall travels 8
		/// units, which at MovementSpeed 2 gives a MovementDuration of 4 seconds.
		/// </summary>
		public float MovementStartOffset = -4;
		public float MovementEndOffset = 4;
		public EMovementDirection MovementDirection = EMovementDirection.Forward;
		public float RotationSpeed = 22.5f;
		public ERotationDirection RotationDirection = ERotationDirection.Forward;
		
		[Header("Snap")]
		public bool SnapEnabled = true;
		public float SnapValue = 1;
		
		public Vector3 BodyPositionOffset = Vector3.zero;
		public float BodyScaleSpeed = 1;
		public float BodyScalePercentage = 0.05f;
		
		[Header("Ends")]
		public bool EndsVisible = true;
		
		[Header("Balls")]
		public bool BallsVisible = true;

		[Header("Wall")]
		public float WallWidth = 0.1f;
		
		/// <summary>
		/// Signed distance from StartPosition along the movement axis, kept between the two
		/// movement offsets by Run.
		/// </summary>
		private float m_currentMovementOffset;
		/// <summary>
		/// The body's y scale as set by updateSize, used by Run as the base of the pulse.
		/// </summary>
		private float m_initialScale;
		
		private float m_scaleProgress;
		private bool m_isEnabled;
		
		public override bool IsGenerator { get { return false; } }

		public Vector3 StartPosition
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			base.Awake();
			m_currentMovementOffset = 0f;
			StartPosition = Position;
			
			EnabledFromSequence += onEnabledFromSequenceEventHandler;
			DisabledFromSequence += onDisabledFromSequenceEventHandler;

			// Set to the opposite of StartEnabled so the setter below does not take its
			// unchanged-value return and does apply the initial state, sounds included.
			m_isEnabled = !StartEnabled;

			IsEnabled = StartEnabled;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Collider = null;
			Body = null;
			EndUp = null;
			EndDown = null;
			BallUp = null;
			BallDown = null;
			WallCollider = null;
			LethalZone = null;
			Container = null;
			SpawnEmitter = null;
			LoopEmitter = null;
			DespawnEmitter = null;
		}

		protected override void Start()
		{
			base.Start();
			
			// Layout is computed only here, so later changes to size fields take effect only on
			// another call.
			updateSize();
		}
		
		public bool IsEnabled
		{
			get { return m_isEnabled; }
			set
			{
				// Assigning the current value is ignored, so repeated enable events do not replay
				// sounds.
				if (m_isEnabled == value)
				{
					return;
				}
				m_isEnabled = value;

				Body.gameObject.SetActive(value);

				BallUp.gameObject.SetActive(BallsVisible && m_isEnabled);
				BallDown.gameObject.SetActive(BallsVisible && m_isEnabled);

				// The blocking wall collider stays off whenever the wall rotates or a horizontal
				// wall moves; otherwise it follows the enabled state.
				if (RotationEnabled || (MovementEnabled && Mode == EMode.Horizontal))
				{
					WallCollider.enabled = false;
				}
				else
				{
					WallCollider.enabled = value;
				}
				
				LethalZone.enabled = value;

				// Enabling starts the spawn and loop sounds; disabling stops the loop and plays
				// the despawn sound.
				if (value)
				{
					SpawnEmitter.Play();
					LoopEmitter.Play();
				}
				else
				{
					LoopEmitter.Stop();
					DespawnEmitter.Play();
				}
			}
		}

		public override void Run()
		{
			base.Run();
			m_scaleProgress += Time.deltaTime * BodyScaleSpeed;
			
			var scale = Body.localScale;
			// Height oscillates around m_initialScale by BodyScalePercentage. With 0.05 it swings
			// between 0.95 and 1.05 times the base, one cycle every 2π/BodyScaleSpeed seconds,
			// about 6.3 at speed 1.
			scale.y = m_initialScale + Mathf.Sin(m_scaleProgress) * BodyScalePercentage * m_initialScale;
			Body.localScale = scale;
			
			// movement
			if (MovementEnabled)
			{
				// Signed step for this frame; a positive step moves toward MovementEndOffset.
				var v = (int)MovementDirection * MovementSpeed * Time.deltaTime;
				
				var target = MovementDirection == EMovementDirection.Forward ? MovementEndOffset : MovementStartOffset;
				int otherwiseChanged = 0;
				// Any overshoot past the current limit is reflected back and the direction
				// flipped. For example, moving forward at 3.5 with limit 4 and a step of 1 gives
				// offset 4, step -0.5 and direction Backward, then 3.5 after the add below. The
				// counter stops after 100 reflections.
				while (((MovementDirection == EMovementDirection.Forward && (m_currentMovementOffset + v > target)) // moving fwd
							|| (MovementDirection == EMovementDirection.Backward && (m_currentMovementOffset + v < target))) // moving backward
							&& otherwiseChanged++ < 100)
				{
					v -= target - m_currentMovementOffset;
					v *= -1;
					m_currentMovementOffset = (MovementDirection == EMovementDirection.Forward ? MovementEndOffset : MovementStartOffset);
					MovementDirection = (EMovementDirection)(MovementDirection == EMovementDirection.Forward ? -1 : 1);
					target = MovementDirection == EMovementDirection.Forward ? MovementEndOffset : MovementStartOffset;
				}
				
				m_currentMovementOffset += v;
				
				// A horizontal wall moves along world up and a vertical one along world right, in
				// both cases across the wall's length.
				switch (Mode)
				{
					case EMode.Horizontal:
						Position = StartPosition + m_currentMovementOffset * Vector3.up;
						break;
					case EMode.Vertical:
						Position = StartPosition + m_currentMovementOffset * Vector3.right;
						break;
					default:
						throw new NotImplementedException();
				}
			}
			
			if (RotationEnabled)
			{
				// Rotation accumulates on Container each frame around a pivot derived from
				// StartPosition, not from the moved Position.
				Container.RotateAround(
					RotationPoint, 
					Vector3.forward, 
					RotationSpeed * (int)RotationDirection * Time.deltaTime
				);
			}
		}
		
		private void updateSize()
		{
			MovementDuration = Mathf.Abs(MovementEndOffset - MovementStartOffset) / MovementSpeed;
			RotationDuration = 360f / RotationSpeed;
			
			// Container is reset before StartRotation or the diagonal angle is applied, so
			// rotations do not stack across calls.
			Container.localPosition = Vector3.zero;
			Container.localEulerAngles = Vector3.zero;
			
			// StartRotation takes precedence; DiagonalAngle is only applied to walls that do not
			// rotate.
			if (RotationEnabled)
			{
				Container.RotateAround(RotationPoint, Vector3.forward, StartRotation);
			}
			else if (Diagonal)
			{
				Container.localEulerAngles = new Vector3(0f, 0f, DiagonalAngle);
			}
			
			var size = Body.localScale;
			if (Mode == EMode.Horizontal)
			{
				// Body length is Length plus BodyLengthOffset, adjusted by the end offsets with
				// opposite signs per mode. For example, Horizontal with Length 5, EndUpOffset 0.5
				// and EndDownOffset 0 gives 4.5.
				size.x = Length + BodyLengthOffset - EndUpOffset + EndDownOffset;
			}
			else
			{
				size.x = Length + BodyLengthOffset + EndUpOffset - EndDownOffset;
			}
			
			m_initialScale = size.y;
			Body.localScale = size;
			
			// The body is shifted along its length axis by half the summed end offsets, for
			// example 0.25 for offsets 0.5 and 0.
			var offset = BodyPositionOffset;
			if (Mode == EMode.Horizontal) offset.x += (EndUpOffset + EndDownOffset) * 0.5f;
			else offset.y += (EndUpOffset + EndDownOffset) * 0.5f;
			Body.localPosition = offset;
			
			EndUp.gameObject.SetActive(EndsVisible);
			EndDown.gameObject.SetActive(EndsVisible);
			
			bool isEnabled = m_isEnabled;
			BallUp.gameObject.SetActive(BallsVisible && isEnabled);
			BallDown.gameObject.SetActive(BallsVisible && isEnabled);
			
			if (Mode == EMode.Horizontal)
			{
				// Dividing the end offsets by cos(DiagonalAngle) lengthens them on diagonal walls;
				// at 45 degrees an offset of 0.5 becomes about 0.71.
				var step = Diagonal ? Mathf.Cos(DiagonalAngle * Mathf.Deg2Rad) : 1;
				
				Collider.size = new Vector2(Length, Width);
				
				EndUp.localPosition = new Vector3(-Length*0.5f + EndUpOffset / step, 0f);
				EndUp.localEulerAngles = new Vector3(0f, 0f, 90f + (Diagonal ? -DiagonalAngle : 0f));
				
				EndDown.localPosition = new Vector3(Length*0.5f + EndDownOffset / step, 0f);
				EndDown.localEulerAngles = new Vector3(0f, 0f, -90f + (Diagonal ? -DiagonalAngle : 0f));
				
				// Balls sit at the wall's two ends plus their own offsets, and are shown only
				// while BallsVisible is set and the wall is enabled.
				BallUp.localPosition = BallUpOffset + new Vector3(-Length*0.5f, 0f);
				BallDown.localPosition = BallDownOffset + new Vector3(Length*0.5f, 0f);

				WallCollider.size = new Vector2(Length, WallWidth);
			}
			else
			{
				var step = Diagonal ? Mathf.Cos(DiagonalAngle * Mathf.Deg2Rad) : 1;
				
				Collider.size = new Vector2(Width, Length);
				
				EndUp.localPosition = new Vector3(0f, Length*0.5f + EndUpOffset / step);
				EndUp.localEulerAngles = new Vector3(0f, 0f, Diagonal ? -DiagonalAngle : 0f);
				
				EndDown.localPosition = new Vector3(0f, -Length*0.5f + EndDownOffset / step);
				EndDown.localEulerAngles = new Vector3(0f, 0f, Diagonal ? -DiagonalAngle : 0f);
				
				BallUp.localPosition = BallUpOffset + new Vector3(0f, Length*0.5f);
				BallDown.localPosition = BallDownOffset + new Vector3(0f, -Length*0.5f);

				WallCollider.size = new Vector2(WallWidth, Length);
			}
		}

		private void onDisabledFromSequenceEventHandler(SequencerItem source, DisabledEventArgs args)
		{
			IsEnabled = false;
		}

		private void onEnabledFromSequenceEventHandler(SequencerItem source, EnabledEventArgs args)
		{
			IsEnabled = true;
		}

		/// <summary>
		/// Pivot for rotation. For example, Start on a horizontal wall of Length 5 gives
		/// StartPosition moved 2.5 units along world left, while Center returns StartPosition
		/// itself.
		/// </summary>
		public Vector3 RotationPoint
		{
			get
			{
				var carta = Vector3.zero;
				switch (RotationOrigin)
				{
					case ERotationOrigin.Center:
						carta = StartPosition;
						break;
					case ERotationOrigin.Start:
						carta = StartPosition + (Mode == EMode.Horizontal ? Vector3.left : Vector3.down) * Length * 0.5f;
						break;
					case ERotationOrigin.End:
						carta = StartPosition + (Mode == EMode.Horizontal ? Vector3.right : Vector3.up) * Length * 0.5f;
						break;
					default:
						throw new NotImplementedException();
				}
				return carta;
			}
		}
	}
	
}
