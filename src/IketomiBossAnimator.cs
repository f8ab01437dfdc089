/*
 * Drives the boss's visual phases. Each NextState call starts a tween that moves the position,
 * scale and skeleton tint from their current values to the next Step, and Run advances that tween.
 * When a hand starts despawning, the next HandNames entry swaps the attachments of two skeleton
 * slots and fades those slots' alpha from 1 to 0. Each attack by the boss's ProjectileThrower
 * takes a background projectile from a pool. Steps and Hands are used in order, one entry per use.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class IketomiBossAnimator : ActorAnimator
	{
		#region Internal classes

		[Serializable]
		public class Step
		{
			/// <summary>
			/// Target values for one phase transition, tweened from whatever the transform and tint
			/// hold when NextState is called.
			/// </summary>
			public Vector3 Scale = Vector3.one;
			public Vector3 Position = new Vector3( 0, -5, 0 );
			public Color Tint = new Color( 0f, 0f, 0f, 0.5f );
			public Pankapu.Helper.Math.EEasingType Easing = Pankapu.Helper.Math.EEasingType.CubicInOut;
			public float Duration = 3f;
		}

		[Serializable]
		public class HandNames
		{
			[UnityEngine.Serialization.FormerlySerializedAs( "Hand1" )]
			public string Hand1Slot;
			public string Hand1NewAttachment;
			[UnityEngine.Serialization.FormerlySerializedAs( "Hand2" )]
			public string Hand2Slot;
			public string Hand2NewAttachment;
		}
		#endregion

		#region Variables

		public IketomiBossProjectileBackground ProjectileBackground;

		public Step[] Steps;
		/// <summary>
		/// Index of the next Step to use; it grows by one per NextState call and is never reset.
		/// </summary>
		private int m_stepIndex;

		[Header( "Hands" )]
		public HandNames[] Hands;
		public Color StartTint = new Color( 0f, 0f, 0f, 0.5f );
		public Pankapu.Helper.Math.EEasingType HandTweenEasing;
		public float HandTweenDuration = 2f;

		[Header( "Sounds" )]
		public FMODUnity.StudioEventEmitter TransitionEmitter;

		private IketomiBoss m_actor;
		private MonoBehaviourPool<IketomiBossProjectileBackground> m_projectileBackgroundPool;

		private bool m_tweenEnabled;
		private Step m_tweenStep;
		private float m_tweenProgress;
		private Vector3 m_tweenScaleStartValue;
		private Vector3 m_tweenPositionStartValue;
		private Color m_tweenTintStartValue;

		/// <summary>
		/// Index of the next HandNames entry; it grows by one per accepted hand despawn.
		/// </summary>
		private int m_handIndex;
		private bool m_handTweenEnabled;
		private float m_handTweenTimer;
		/// <summary>
		/// The two slots whose alpha is faded by the current hand tween.
		/// </summary>
		private Spine.Slot[] m_handsSlot = new Spine.Slot[2];
		#endregion


		#region MonoBehaviour methods

		protected override void Awake()
		{
			base.Awake();

			// Only the first skeleton is tinted and gets its slots changed.
			this.Skeleton = this.Skeletons[0];
			this.Skeleton.Tint = this.StartTint;
			this.m_actor = this.Actor as IketomiBoss;
			this.m_projectileBackgroundPool = new MonoBehaviourPool<IketomiBossProjectileBackground>( this.ProjectileBackground, 1, true );
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			this.ProjectileBackground = null;
			this.Steps = null;
			this.Hands = null;
			this.TransitionEmitter = null;
			this.m_actor = null;
			if( this.m_projectileBackgroundPool != null )
			{
				this.m_projectileBackgroundPool.Destroy();
				this.m_projectileBackgroundPool = null;
			}
			this.m_tweenStep = null;
			this.m_handsSlot = null;
		}
		#endregion


		#region ActorAnimator methods

		protected override void initializeVars()
		{
			this.m_tweenEnabled = false;
		}

		protected override void PlayAppropriateAnimationImpl()
		{
			this.PlayAnimation( STATIC, true );
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler( EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.DespawnStart, EventDispatcher.EPriority.Display, onDespawnStartEventHandler );
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler( EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.DespawnStart, EventDispatcher.EPriority.Display, onDespawnStartEventHandler );
		}

		public override void Run()
		{
			base.Run();

			if( this.m_tweenEnabled )
			{
				this.m_tweenProgress += Time.deltaTime;
				// Elapsed time is eased into a 0 to 1 progress over the step's Duration, and the
				// same progress drives position, scale and tint together.
				var progress = Pankapu.Helper.Math.Ease( this.m_tweenStep.Easing, this.m_tweenProgress, 0f, 1f, this.m_tweenStep.Duration, true );

				this.Position = Vector3.Lerp( this.m_tweenPositionStartValue, this.m_tweenStep.Position, progress );
				this.CachedTransform.localScale = Vector3.Lerp( this.m_tweenScaleStartValue, this.m_tweenStep.Scale, progress );
				this.Skeleton.Tint = Color.Lerp( this.m_tweenTintStartValue, this.m_tweenStep.Tint, progress );

				// The tween stays on until the elapsed time reaches Duration, so the frame that
				// reaches it applies the end values.
				this.m_tweenEnabled = this.m_tweenProgress < this.m_tweenStep.Duration;
			}

			if( this.m_handTweenEnabled )
			{
				this.m_handTweenTimer += Time.deltaTime;

				for( var i = 0; i < this.m_handsSlot.Length; i++ )
				{
					// Both slots share one alpha that is eased from 1 by -1 to 0; with linear
					// easing and the default 2 s, alpha is 0.5 after 1 s.
					this.m_handsSlot[i].a = Pankapu.Helper.Math.Ease( this.HandTweenEasing, this.m_handTweenTimer, 1f, -1f, this.HandTweenDuration, true );
				}

				this.m_handTweenEnabled = this.m_handTweenTimer < this.HandTweenDuration;
			}
		}
		#endregion


		#region Events

		private void onAttackStartEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as AttackStartEvent;

			// The weapon is matched by reference against the boss's own ProjectileThrower.
			if( e.Weapon == this.m_actor.ProjectileThrower )
			{
				var projectileBackground = this.m_projectileBackgroundPool.GetObject();
				// The local position is random, with x in [-10, 10] and y in [5, 10].
				projectileBackground.LocalPosition = new Vector3( UnityEngine.Random.Range( -10f, 10f ), UnityEngine.Random.Range( 5f, 10f ) );
				projectileBackground.gameObject.SetActive( true );
			}
		}

		private void onDespawnStartEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as DespawnStartEvent;

			// The !m_handTweenEnabled guard means hands that start despawning while a fade runs
			// use up no extra HandNames entry.
			if( e.Target.ActorID == EActorID.IketomiHand && !this.m_handTweenEnabled )
			{
				this.m_handTweenEnabled = true;
				this.m_handTweenTimer = 0f;
				this.m_handsSlot[0] = this.Skeleton.Skeleton.FindSlot( this.Hands[this.m_handIndex].Hand1Slot );
				// SetAttachment is given the slot's name read back from the slot found above, so
				// the slot must exist or FindSlot's result is dereferenced.
				this.Skeleton.Skeleton.SetAttachment( this.m_handsSlot[0].Data.Name, this.Hands[this.m_handIndex].Hand1NewAttachment );
				this.m_handsSlot[1] = this.Skeleton.Skeleton.FindSlot( this.Hands[this.m_handIndex].Hand2Slot );
				this.Skeleton.Skeleton.SetAttachment( this.m_handsSlot[1].Data.Name, this.Hands[this.m_handIndex].Hand2NewAttachment );
				this.m_handIndex++;
			}
		}
		#endregion


		#region Public methods

		public void NextState()
		{
			this.TransitionEmitter.Play();
			this.m_tweenEnabled = true;
			// The post-increment means Steps needs one entry for every NextState call made over
			// the fight.
			this.m_tweenStep = this.Steps[this.m_stepIndex++];
			this.m_tweenProgress = 0f;
			// Capturing the current values lets the new tween start smoothly even if the previous
			// one had not finished.
			this.m_tweenPositionStartValue = this.Position;
			this.m_tweenScaleStartValue = this.CachedTransform.localScale;
			this.m_tweenTintStartValue = this.Skeleton.Tint;
		}
		#endregion
	}
}
