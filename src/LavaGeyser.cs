/*
 * Drives a lava column whose height tweens between a raised and a lowered value in response to
 * sequencer enable and disable events, and which a particular weapon hit or charged zone can
 * freeze for a while. The Height setter pushes every change into the top transforms, bottom lines,
 * lethal collider and walkable ground, so all parts follow one value. Run advances the height
 * tween and the freeze timer, while PhysicPreRun jitters the frozen parts during the last
 * ShakeDuration seconds of a freeze. Sequence events are dropped while frozen, and on thaw the
 * geyser tweens toward whatever height the current sequence state calls for.
 */
using System;
using UnityEngine;
using FMODUnity;

using Pankapu;

using Pankapu.Helper;
using Math = Pankapu.Helper.Math;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class LavaGeyser : SequencerItem
	{
		/// <summary>
		/// When true the geyser starts at EnabledHeight, ignores disable events and always returns
		/// to EnabledHeight after a freeze.
		/// </summary>
		public bool AlwaysEnabled = false;

		[Header("Top")]
		public Transform[] Tops;
		public float TopOffset = 0f;
		public Animator[] TopAnimators;
		public SpriteRenderer TopRenderer;
		public SpriteRenderer NegativeTopRenderer;

		[Header("Bottom")]
		public LineRenderer[] Bottoms;
		public AnimatedLineRenderer[] BottomAnimatedLines;
		public LineRenderer NegativeBottomRendrer;

		[Header("LethalZone")]
		public LethalZone LethalZone;
		public BoxCollider2D LethalZoneCollider;

		[Header("Ground")]
		public Transform Ground;
		public MovingGround MovingGround;

		[Header("Sound")]
		public StudioEventEmitter LoopEmitter;


		public override bool IsGenerator { get { return false; } }

		/// <summary>
		/// Seconds a freeze lasts; the shake fills its final ShakeDuration seconds, e.g. 5 and 0.5
		/// shake from 4.5 s to 5 s.
		/// </summary>
		public float FrozenDuration = 5f;

		public float EnabledHeight = 6f;
		/// <summary>
		/// Units per second: a tween lasts the height distance divided by this, e.g. from 1 to 6 at
		/// speed 6 takes 5/6 s.
		/// </summary>
		public float EnabledSpeed = 6f;
		public Math.EEasingType EnabledEasing = Math.EEasingType.CubicInOut;

		public float DisabledHeight = 1f;
		public float DisabledSpeed = 6f;
		public Math.EEasingType DisabledEasing = Math.EEasingType.CubicInOut;

		public float SnapTolerance = 1f;
		public float LavaOffset = 0.25f;
		/// <summary>
		/// Extra collider height beyond the lava column; the collider is m_height plus this tall.
		/// </summary>
		public float LethalZoneColliderOffset = 0.25f;
		public float GroundOffset = 0.2f;

		// shake
		[Header("Shake")]
		public float ShakeDuration = 0.5f;
		public Vector2 ShakeAmount = new Vector2(0.05f, 0.05f);

		private bool m_isShaking = false;
		private float m_isShakingTimer = 0f;
		/// <summary>
		/// Positions captured when a shake starts; each shake frame offsets from them and stopShake
		/// puts them back, so offsets never accumulate.
		/// </summary>
		private Vector3 m_movingGroundShakeStartLocalPosition;
		private Vector3 m_bodyShakeStartLocalPosition;
		private Vector3 m_topShakeStartLocalPosition;

		private bool m_frozen = false;
		private float m_frozenTimer = 0f;

		private bool m_timerEnabled = false;
		private float m_timer = 0f;
		private float m_timerDuration = 0f;
		private Math.EEasingType m_timerEasing;

		/// <summary>
		/// The tween moves from m_startHeight by m_heightModifier (target minus start, signed) over
		/// m_timerDuration.
		/// </summary>
		private float m_startHeight;
		private float m_heightModifier;
		
		private float m_height = 0f;
		/// <summary>
		/// Single source of truth for the column height; assigning it immediately repositions tops,
		/// bottoms, collider and ground.
		/// </summary>
		private float Height
		{
			get { return m_height; }
			set
			{
				m_height = value;

				// top
				for(int i =0; i < Tops.Length; ++i)
				{
					Transform top = Tops[i];
					top.localPosition = new Vector3(top.localPosition.x, m_height + TopOffset, top.localPosition.z);
				}

				
				// bottom
				for(int i =0; i < Bottoms.Length; ++i)
				{
					LineRenderer bottom = Bottoms[i];
					// Point 1 of each bottom line follows the height while point 0 stays where it
					// is.
					bottom.SetPosition(1, new Vector3(0f, m_height));
				}

				// lethal
				LethalZoneCollider.size = new Vector2(LethalZoneCollider.size.x, m_height + LethalZoneColliderOffset);
				// Half the size as offset keeps the collider's bottom at local y 0 while it grows
				// upward.
				LethalZoneCollider.offset = new Vector2(0f, LethalZoneCollider.size.y * 0.5f);

				// ground
				Ground.localPosition = new Vector3(Ground.localPosition.x, m_height + GroundOffset, Ground.localPosition.z);
			}
		}



		#region Unity Methods

		protected override void Awake()
		{
			base.Awake();
			// Snaps to the resting height with no tween.
			Height = AlwaysEnabled ? EnabledHeight : DisabledHeight;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Paired with the removal in OnDisable so handlers are not added twice and a disabled
			// geyser gets no sequence events.
			EnabledFromSequence += onEnableFromSequence;
			DisabledFromSequence += onDisabledFromSequence;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EnabledFromSequence -= onEnableFromSequence;
			DisabledFromSequence -= onDisabledFromSequence;
		}

		#endregion

		#region Implement GameElement

		public override bool HasPhysicPreRun { get { return true; } }
		public override void PhysicPreRun()
		{
			base.PhysicPreRun();

			if(m_isShaking)
			{
				m_isShakingTimer += Time.deltaTime;
				if(m_isShakingTimer > ShakeDuration)
				{
					stopShake();
				}
				else
				{
					// One random offset per frame is shared by ground, tops and body so they shake
					// together.
					Vector2 circle = UnityEngine.Random.insideUnitCircle;
					Vector3 movingGroundPos = m_movingGroundShakeStartLocalPosition;
					movingGroundPos.x += circle.x * ShakeAmount.x;
					movingGroundPos.y += circle.y * ShakeAmount.y;
					MovingGround.LocalPosition = movingGroundPos;

					for(int i =0; i < Tops.Length; ++i)
					{
						// Every top shares the start position captured from Tops[0].
						Vector3 topPos = m_topShakeStartLocalPosition;
						topPos.x += circle.x * ShakeAmount.x;
						topPos.y += circle.y * ShakeAmount.y;
						Tops[i].localPosition = topPos;
					}

					Vector3 bodyPos = m_bodyShakeStartLocalPosition;
					bodyPos.x += circle.x * ShakeAmount.x;
					bodyPos.y += circle.y * ShakeAmount.y;
					for(int i =0; i < BottomAnimatedLines.Length; ++i)
					{
						BottomAnimatedLines[i].LocalPosition = bodyPos;
					}
				}
			}
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			if (!triggerEnterEnabled) { return; }

			// must be done in trigger because we need to be within the 
			// trigger collider (receiving physic post run)
			WeaponCollider weaponCollider = null;
			if(!m_frozen)
			{
				// Freezes on a hit-actor weapon collider from FaithSpecialGroundWeaponProjectile,
				// or on any collider carrying FaithChargedWeaponZone.
				if( 
					(ColliderUtils.TryGetWeaponCollider(collider, WeaponCollider.EHitType.HitActor, out weaponCollider) &&
					 (weaponCollider.Weapon.WeaponID == EWeaponID.FaithSpecialGroundWeaponProjectile)) ||
					(collider.GetComponent<FaithChargedWeaponZone>())
					)
				{
					// freeze!
					m_frozen = true;
					m_frozenTimer = 0f;
					// Cancels any running tween, so the lava holds its current height while
					// frozen.
					m_timerEnabled = false;

					if(weaponCollider)
					{
						// Only the projectile case has a weapon collider; it is told it struck an
						// obstacle.
						weaponCollider.Weapon.Hit(EWeaponHitType.Obstacle, this, null, null, null, gameObject);
					}

					// animation
					for(int i =0; i < TopAnimators.Length; ++i)
					{
						TopAnimators[i].enabled = false;
					}
					NegativeTopRenderer.enabled = true;

					for(int i =0; i < BottomAnimatedLines.Length; ++i)
					{
						// Copies the first line's frame to all lines before stopping them so the
						// frozen lines match.
						BottomAnimatedLines[i].CurrentFrame = BottomAnimatedLines[0].CurrentFrame;
						BottomAnimatedLines[i].enabled = false;
					}
					NegativeBottomRendrer.enabled = true;

					LethalZone.enabled = false;

					Ground.gameObject.SetActive(true);

					LoopEmitter.Stop();
				}
			}
		}

		public override void Run()
		{
			base.Run();

			if(m_timerEnabled)
			{
				m_timer += Time.deltaTime;

				Height = Math.Ease(m_timerEasing, m_timer, m_startHeight, m_heightModifier, m_timerDuration, true);

				// The tween ends on the first frame at or past m_timerDuration, after Height was
				// set for that frame.
				m_timerEnabled = m_timer < m_timerDuration;
			}

			if(m_frozen)
			{
				m_frozenTimer += Time.deltaTime;

				// The !m_isShaking guard captures start positions only once per freeze.
				if((m_frozenTimer > FrozenDuration - ShakeDuration) && !m_isShaking)
				{
					m_isShaking = true;
					m_isShakingTimer = 0f;
					m_movingGroundShakeStartLocalPosition = MovingGround.LocalPosition;
					m_topShakeStartLocalPosition = Tops[0].localPosition;
					m_bodyShakeStartLocalPosition = BottomAnimatedLines[0].LocalPosition;
				}

				if(m_frozenTimer > FrozenDuration)
				{
					stopShake();

					// restart
					m_frozen = false;

					// animation
					for(int i =0; i < TopAnimators.Length; ++i)
					{
						TopAnimators[i].enabled = true;
					}
					NegativeTopRenderer.enabled = false;

					for(int i =0; i < BottomAnimatedLines.Length; ++i)
					{
						BottomAnimatedLines[i].enabled = true;
					}
					NegativeBottomRendrer.enabled = false;

					LethalZone.enabled = true;

					Ground.gameObject.SetActive(false);

					LoopEmitter.Play();

					// Events arriving during the freeze were dropped, so the target comes from the
					// current state.
					if(AlwaysEnabled || IsSequenceEnabled)
					{
						startEnabledTween();
					}
					else
					{
						startDisabledTween();
					}
				}
			}
		}
		#endregion

		#region Actions

		/// <summary>
		/// Called on shake timeout in PhysicPreRun and again on thaw in Run; the second call just
		/// rewrites the same positions.
		/// </summary>
		private void stopShake()
		{
			m_isShaking = false;
			MovingGround.LocalPosition = m_movingGroundShakeStartLocalPosition;
			for(int i =0; i < Tops.Length; ++i)
			{
				Tops[i].localPosition = m_topShakeStartLocalPosition;
			}
			for(int i =0; i < BottomAnimatedLines.Length; ++i)
			{
				BottomAnimatedLines[i].LocalPosition = m_bodyShakeStartLocalPosition;
			}
		}

		private void onEnableFromSequence(SequencerItem source, EnabledEventArgs args)
		{
			if(m_frozen) { return; }
			startEnabledTween();
		}

		private void startEnabledTween()
		{
			// If Height already equals the target the duration is 0 and the existing tween state
			// is left as it is.
			m_timerDuration = Mathf.Abs(EnabledHeight - Height) / EnabledSpeed;
			if(m_timerDuration > 0f)
			{
				m_timer = 0f;
				m_timerEasing = EnabledEasing;
				m_timerEnabled = m_timerDuration > 0f;

				m_startHeight = Height;
				m_heightModifier = EnabledHeight - Height;
			}
		}

		private void onDisabledFromSequence(SequencerItem source, DisabledEventArgs args)
		{
			// An AlwaysEnabled geyser is never lowered by the sequence.
			if(m_frozen || AlwaysEnabled) { return; }
			startDisabledTween();
		}

		private void startDisabledTween()
		{
			m_timerDuration = Mathf.Abs(DisabledHeight - Height) / DisabledSpeed;
			if(m_timerDuration > 0f)
			{
				m_timer = 0f;
				m_timerEasing = DisabledEasing;
				m_timerEnabled = m_timerDuration > 0f;

				m_startHeight = Height;
				m_heightModifier = DisabledHeight - Height;
			}
		}
		#endregion
	}
}
