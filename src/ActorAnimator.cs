/*
 * Drives the Spine skeletons of one actor, keeping animation playback, tinting, hit blinking and
 * freeze visuals in step with the actor's lifecycle. Spawn, despawn, pause, health,
 * invulnerability and state events arrive through EventDispatcher handlers registered in OnEnable
 * and removed in OnDisable; each handler checks that the event targets this Actor. Animation
 * requests go through PlayAnimations or AddAnimations, which mirror the same track 0 queue onto
 * the dark-zone copy and, while it is active, the negative freeze copy. Ends of track 0
 * animations, ends of blocking animations, spawn ends and idle stack changes raise
 * NeedAppropriateAnimation. LateRun then calls the subclass's PlayAppropriateAnimationImpl once no
 * blocking animation is counted and the actor is not freezing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;
using Pankapu.Helper;
using Math = Pankapu.Helper.Math;

namespace Pankapu
{
	/// <summary>
	/// Subclasses supply initializeVars, which runs at every spawn start, and may override the
	/// empty spawn, despawn and appropriate-animation hooks.
	/// </summary>
	public abstract class ActorAnimator : GameElement
	{
		#region Members

		#region Constants

		public const string STATIC = "OK_static";
		public const string RUN = "OK_run";

		public const string BLOCK_HIT = "OK_block_hit";
		public const string HIT = "OK_hit";
		public const string HIT_AIR = "OK_hit_air";

		public const string BLOCK_START = "OK_block_01_startup";
		public const string BLOCK_LOOP = "OK_block_02_cycle";

		public const string JUMP_STARTUP = "OK_jump_00_startup";
		public const string JUMP_RISE = "OK_jump_01_rise";
		public const string JUMP_ZENITH = "OK_jump_02_zenith";
		public const string JUMP_FALL = "OK_jump_03_fall";
		public const string JUMP_RECOVER = "OK_jump_04_recover";

		public const string SPECIAL_ATTACK = "OK_specialAttack";

		public const string DEATH = "OK_death";
		public const string DEATH_AIR = "OK_death_air";
		public const string RESPAWN = "OK_respawn";

		public const string DODGE_FORWARD = "OK_dodge_forward";
		public const string DODGE_BACKWARD = "OK_dodge_backward";

		/// <summary>
		/// Followed by a two-digit, one-based combo number, as PlayBaseAttack builds it.
		/// </summary>
		public const string ATTACK_PREFIX = "OK_attack_";
		public const string ATTACK_AIR_PREFIX = "OK_air_attack_";

		public const string SPAWN_ID_INVOKED = "Invoked";

		/// <summary>
		/// Matches the first default entry of Despawns and is the fallback returned by
		/// getDeathDespawnID.
		/// </summary>
		public const string DESPAWN_ID_DEATH = "Death";

		/// <summary>
		/// Seconds each blink phase lasts: alpha alternates between 0 and 1 every 0.08 s while a
		/// hit invulnerability is active.
		/// </summary>
		private const float BLINK_FREQ = 0.08f;

		#endregion

		#region Types

		/// <summary>
		/// Spawn setup picked by ID from Spawns when a SpawnStartEvent asks for a lookup.
		/// </summary>
		[Serializable]
		public class SpawnType
		{
			public string ID = string.Empty;
			public bool SetSourcePosition = false;
			public Vector3 SourcePosition = Vector3.zero;
			public bool DisableBehaviour = false;
			public bool WarpToGroundAtEnd = false;
		}

		/// <summary>
		/// Despawn setup picked by ID from Despawns at despawn start; DisableGameObject decides
		/// what happens to the GameObject at despawn end.
		/// </summary>
		[Serializable]
		public class DespawnType
		{
			public string ID = string.Empty;
			public bool DisableBehaviour = true;
			public bool StopGroundDetection = false;
			public bool SetTargetPosition = false;
			public Vector3 TargetPosition = Vector3.zero;
			public float Duration = 0f;
			public bool DisableGameObject = true;
			public VibrationInfo Vibration = new VibrationInfo();

			[Serializable]
			public class VibrationInfo
			{
				public bool Enabled = false;
				public float LeftAmount = 1f;
				public float RightAmount = 1f;
				public float Duration = 0.2f;
			}

			public DespawnType()
			{
			}

			/// <summary>
			/// pStopBehaviour feeds DisableBehaviour. For example, ("Anima", false, true, false,
			/// true, 1.5f) keeps the behaviour running, stops ground detection, sets no target
			/// position, disables the GameObject and lasts 1.5.
			/// </summary>
			public DespawnType(string pID, bool pStopBehaviour = true, bool pStopGroundDetection = false, bool pSetTargetPosition = false, bool pDisableGameObject = true, float duration = 0f)
			{
				ID = pID;
				DisableBehaviour = pStopBehaviour;
				StopGroundDetection = pStopGroundDetection;
				SetTargetPosition = pSetTargetPosition;
				DisableGameObject = pDisableGameObject;
				Duration = duration;
			}
		}

		/// <summary>
		/// One entry of a track 0 queue: StartAt becomes the entry's TrackTime and Delay is passed
		/// to AddAnimation, so it has no effect on the first entry of PlayAnimations.
		/// </summary>
		public class AnimationInfo
		{
			public string Name;
			public bool Loop;
			public float StartAt;
			public float Delay;

			public AnimationInfo(string name, bool loop = false, float startAt = 0f, float delay = 0f)
			{
				Name = name;
				Loop = loop;
				StartAt = startAt;
				Delay = delay;
			}
		}

		#endregion

		#region Inspector Fields

		public Actor Actor;

		/// <summary>
		/// Default entries cover both IDs getDeathDespawnID can return, so a dead actor finds a
		/// despawn type without extra setup.
		/// </summary>
		public DespawnType[] Despawns = new DespawnType[] { new DespawnType(DESPAWN_ID_DEATH), new DespawnType("Anima", false, true, false, true, 1.5f) };

		public SpawnType[] Spawns;

		public bool HitTintAllowed = true;
		public Color HitTint = Color.white;

		/// <summary>
		/// Lazily cast from Actor; stays null when Actor is not a MovableActor, and the cast is
		/// retried on each such access.
		/// </summary>
		private MovableActor m_movableActor;
		public MovableActor MovableActor
		{
			get
			{
				if (m_movableActor == null)
				{
					m_movableActor = Actor as MovableActor;
				}
				return m_movableActor;
			}
		}

		/// <summary>
		/// Every entry is initialized in Awake.
		/// </summary>
		public SkeletonAnimation[] Skeletons;
		#endregion

		#region Skeletons and Animation Handling

		// Main skeleton to play animations on
		private SkeletonAnimation m_skeleton;

		// The action state of the player. Used to know how many animations are currently being played on top of main ones.
		private int m_blockingAnimationCount = 0;

		// Do we need to play appropriate animation
		private bool m_needAppropriateAnimation = false;
        /// <summary>
        /// Set once OnDisable has saved a time scale, so OnEnable restores a value only when one
        /// was actually saved.
        /// </summary>
        protected bool m_timeScaleBeforeDisableSetted = false;
		protected float m_timeScaleBeforeDisable;
		/// <summary>
		/// Guards against a second PauseStart overwriting m_timeScaleBeforePause with the already
		/// zeroed scale.
		/// </summary>
		private bool m_animationIsPaused;
		private float m_timeScaleBeforePause;

		// To know which attack animation was playing before a special attack.
		private int m_baseAttackIdGround;
		private int m_baseAttackIdAir;

		/// <summary>
		/// Idle animations pushed by callers; the most recent push wins, and an empty stack falls
		/// back to STATIC.
		/// </summary>
		private Stack<string> m_idleAnimations = new Stack<string>();
		public string IdleAnimation
		{
			get
			{
				if (m_idleAnimations.Count == 0)
				{
					return ActorAnimator.STATIC;
				}
				return m_idleAnimations.Peek();
			}
		}

		/// <summary>
		/// Copy of the main skeleton frozen on its current frame while the actor is freezing;
		/// created lazily in enableFreezeState and dropped when Skeleton is replaced.
		/// </summary>
		private SkeletonAnimation m_negativeSkeleton = null;
		#endregion

		#region Dark Zone
		[Header("DarkZone")]
		public string DarkenLayer;
		public SkeletonAnimation DarkSkeleton;
		public Material DarkInvisibleMaterial;
		public Material DarkVisibleMaterial;
        [SpineSlot("", "DarkSkeleton")]
        public string[] VisibleBones;
        /// <summary>
        /// Runtime copy of DarkSkeleton made in Awake; it receives the same animation calls as the
        /// main skeleton.
        /// </summary>
        private SkeletonAnimation m_darkSkeleton;
		#endregion

		#region Tinting
		//tint
		private bool m_tintEnabled = false;
		private float m_tintTimer = 0f;
		private float m_tintDuration = 0f;
		private Math.EEasingType m_tintEasingType = Pankapu.Helper.Math.EEasingType.Linear;
		private Color m_tintStartValue;
		private Color m_tintEndValue;
		/// <summary>
		/// Counts time since the tween started, compared with m_tintKeepEnabledDuration, which
		/// already includes the tween duration.
		/// </summary>
		private float m_tintKeepEnabledTimer;
		private float m_tintKeepEnabledDuration;
		private bool m_tintIsFadingOut;
		private bool m_tintFadeOutAtEndEnabled;
		private Math.EEasingType m_tintFadeOutEasing;
		private float m_tintFadeOutDuration;
		#endregion
		
		#endregion

		#region Methods

		protected abstract void initializeVars();
		#region GameElement

		/// <summary>
		/// A single instance reused by PlayAnimation and AddAnimation to avoid allocating one per
		/// call; its fields are overwritten on every call.
		/// </summary>
		private AnimationInfo m_animationInfo = new AnimationInfo(string.Empty);
		#endregion

		#region MonoBehaviour

		protected override void Awake()
		{
			base.Awake();

			// Skeletons must be assigned in the inspector, since Length is read without a null
			// check.
			for (int i = 0; i < Skeletons.Length; ++i)
			{
				Skeletons[i].Initialize(false);
			}

			#region DarkZone
			// The dark copy is only built when a DarkenCamera exists and a DarkSkeleton is
			// assigned; otherwise m_darkSkeleton stays null and every mirroring call skips it.
			if (DarkenCamera.Singleton && DarkSkeleton)
			{
				m_darkSkeleton = Instantiate(DarkSkeleton);

				var slots = m_darkSkeleton.skeleton.Slots;

				foreach (var slot in slots)
				{
					// Slots whose names appear in VisibleBones get the visible material and every
					// other slot gets the invisible one, so only the listed slots show on the
					// darken layer.
					if (Array.IndexOf(VisibleBones,slot.Data.Name) == -1)
					{
						m_darkSkeleton.CustomSlotMaterials[slot] = DarkInvisibleMaterial;
					}
					else
					{
						m_darkSkeleton.CustomSlotMaterials[slot] = DarkVisibleMaterial;
					}

				}

				// The copy sits on DarkenLayer as a child of DarkSkeleton, at unit local scale and
				// zero local position, so it follows the original's transform.
				m_darkSkeleton.gameObject.layer = LayerMask.NameToLayer(DarkenLayer);
				m_darkSkeleton.transform.SetParent(DarkSkeleton.transform);
				m_darkSkeleton.transform.localScale = new Vector3(1, 1, 1);
				m_darkSkeleton.transform.localPosition = Vector2.zero;
				m_darkSkeleton.gameObject.SetActive(true);

				Vector3 pos = Position;
				// Gives this animator a random depth between 0 and 50 on each Awake.
				pos.z = UnityEngine.Random.Range(0f, 50f);
				Position = pos;
			}
			#endregion
		}

		/// <summary>
		/// Drops references to skeletons, materials and actors once the component is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			Skeleton = null;
			Skeletons = null;
			m_darkSkeleton = null;
			DarkSkeleton = null;
			DarkInvisibleMaterial = null;
			DarkVisibleMaterial = null;
			m_negativeSkeleton = null;
			Actor = null;
			m_movableActor = null;
			m_idleAnimations = null;
		}

		protected override void OnEnable()
		{
            base.OnEnable();

			// Keeps the skeleton time scale in step with the actor through updateTimeScale while
			// enabled.
			Actor.TimeScaleChanged += onActorTimeScaleChangedEventHandler;

            // Fix pour le timeScale remis à zéro par le management d'event
            if (Skeleton != null && Skeleton.state != null && m_timeScaleBeforeDisableSetted)
            {
                Skeleton.state.TimeScale = m_timeScaleBeforeDisable;
            }

			// Spawn Events
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Modifier, OnSpawnStartEventHandler);
			// SpawnStart is registered at three priorities and OnSpawnStartEventHandler switches
			// on args.Priority, so each registration does a different step of the same spawn.
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, OnSpawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, OnSpawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Display, OnSpawnEndEventHandler);

			// Despawn Events
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Modifier, OnDespawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Display, OnDespawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Display, OnDespawnEndEventHandler);

			// Health Events
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, OnLifePointsChangeEventHandler);

			// Invulnerability Events
			EventDispatcher.Singleton.addEventHandler(EEventType.InvulnerabilityStart, EventDispatcher.EPriority.Display, OnInvulnerabilityStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.InvulnerabilityEnd, EventDispatcher.EPriority.Display, OnInvulnerabilityEndEventHandler);

			// State
			EventDispatcher.Singleton.addEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Display, OnStateChangeEventHandler);
		}

		protected override void OnDisable()
		{
            base.OnDisable();

			// Must mirror OnEnable exactly; a handler left registered would keep firing on a
			// disabled animator.
			Actor.TimeScaleChanged -= onActorTimeScaleChangedEventHandler;

			if (Skeleton != null && Skeleton.state != null)
			{ 
				// Saves the current scale and zeroes it, so a disabled skeleton does not advance;
				// OnEnable restores the saved value.
				m_timeScaleBeforeDisableSetted = true;
				m_timeScaleBeforeDisable = Skeleton.state.TimeScale;
                Skeleton.state.TimeScale = 0f;
			}

			// Spawn Events
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Modifier, OnSpawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, OnSpawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, OnSpawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Display, OnSpawnEndEventHandler);

			// Despawn Events
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Modifier, OnDespawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Display, OnDespawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Display, OnDespawnEndEventHandler);

			// Health Events
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, OnLifePointsChangeEventHandler);

			// Invulerability Events
			EventDispatcher.Singleton.removeEventHandler(EEventType.InvulnerabilityStart, EventDispatcher.EPriority.Display, OnInvulnerabilityStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.InvulnerabilityEnd, EventDispatcher.EPriority.Display, OnInvulnerabilityEndEventHandler);

			// State
			EventDispatcher.Singleton.removeEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Display, OnStateChangeEventHandler);
		}

		#endregion

		#region IUpdatable MonoBehaviour

		/// <summary>
		/// Opts this element into LateRun calls.
		/// </summary>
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

			// Tint, blink and appropriate-animation updates only run while the actor is spawning
			// or spawned.
			if (Actor.HasSpawned || Actor.IsSpawning)
			{
				if (m_tintEnabled)
				{
					m_tintTimer += Time.deltaTime;
					m_tintKeepEnabledTimer += Time.deltaTime;

					// Eased progress from 0 to 1 over m_tintDuration; each channel then moves from
					// start to end by that ratio. For example, a start alpha of 1, an end alpha of
					// 0 and a ratio of 0.5 give an alpha of 0.5.
					var ratio = Math.Ease(m_tintEasingType, m_tintTimer, 0f, 1f, m_tintDuration, true);

					Color newTint = m_tintStartValue;
					newTint.r += ((m_tintEndValue.r - m_tintStartValue.r) * ratio);
					newTint.g += ((m_tintEndValue.g - m_tintStartValue.g) * ratio);
					newTint.b += ((m_tintEndValue.b - m_tintStartValue.b) * ratio);
					newTint.a += ((m_tintEndValue.a - m_tintStartValue.a) * ratio);
					Skeleton.Tint = newTint;

					// Ends the current phase only once the ease has reached 1 and the keep-enabled
					// time, which is the duration plus any extra hold, has passed.
					if (ratio == 1f && m_tintKeepEnabledTimer > m_tintKeepEnabledDuration)
					{
						// A finished fade-out, or a tween without fade-out, ends tinting and
						// clears the tint alpha so the skeleton shows untinted.
						if (m_tintIsFadingOut || !m_tintFadeOutAtEndEnabled)
						{
							// tint tween completed
							m_tintEnabled = false;
							var t = Skeleton.Tint;
							t.a = 0f;
							Skeleton.Tint = t;
						}
						else
						{
							// fade out
							Color temp = m_tintStartValue;
							// The fade-out plays the same tween in reverse, from the end color
							// back to the start, with its own duration and easing and no extra
							// hold.
							m_tintStartValue = m_tintEndValue;
							m_tintEndValue = temp;
							m_tintIsFadingOut = true;
							m_tintTimer = 0f;
							m_tintDuration = m_tintFadeOutDuration;
							m_tintEasingType = m_tintFadeOutEasing;
							m_tintKeepEnabledTimer = 0f;
							m_tintKeepEnabledDuration = 0f;
						}
					}
				}
				else if (m_blinkCount > 0)
				{
					m_blinkTimer += Time.deltaTime;
					// Alternates alpha by phase: at 0.05 s, floor(0.625) = 0 gives alpha 0; at
					// 0.10 s, floor(1.25) = 1 gives alpha 1. The skeleton is therefore hidden
					// first.
					Skeleton.skeleton.a = Mathf.Floor(m_blinkTimer / BLINK_FREQ) % 2;
				}


				// A frozen actor keeps the request pending, so the appropriate animation plays on
				// the first LateRun after the freeze ends.
				if (NeedAppropriateAnimation && !Actor.IsFreezing)
				{
					PlayAppropriateAnimation();
					NeedAppropriateAnimation = false;
				}
			}
		}

		#endregion

		#region Skeleton

		public virtual SkeletonAnimation Skeleton
		{
			get
			{
				return m_skeleton;
			}
			// Swapping the skeleton detaches the old one completely, deactivating it,
			// unsubscribing its state events and clearing its tracks, before wiring the new one.
			set
			{
				// Disable old
				if (Skeleton != null)
				{
					Skeleton.gameObject.SetActive(false);

					if (Skeleton.state != null)
					{
						m_skeleton.StateCreated -= OnSkeletonStateCreated;
						Skeleton.state.Start -= onStateStartEventHandler;
						Skeleton.state.Complete -= onStateCompleteEventHandler;
						Skeleton.state.Interrupt -= onStateInterruptEventHandler;
						Skeleton.state.Event -= onAnimationEvent;

						Skeleton.state.ClearTracks();
					}
				}

				// Add new
				m_skeleton = value;
				if (m_skeleton)
				{
					// The new skeleton is visible only if the actor is spawning or has spawned;
					// the display-priority SpawnStart handler activates it later otherwise.
					m_skeleton.gameObject.SetActive(Actor.IsSpawning || Actor.HasSpawned);

					// Starts with a fully transparent tint, so no tint shows until TweenTint sets
					// one.
					m_skeleton.Tint = new Color(0f, 0f, 0f, 0f);

					// The state may not exist yet; StateCreated re-attaches the handlers once it
					// does, and the direct call covers a state that already exists.
					m_skeleton.StateCreated += OnSkeletonStateCreated;
					AddSkeletonStateEventHandler();

					// Reset negative skeleton
					if (m_negativeSkeleton)
					{
						m_negativeSkeleton.gameObject.SetActive(false);
						m_negativeSkeleton = null;
					}
				}
			}
		}

		private void OnSkeletonStateCreated(object sender, EventArgs args)
		{
			AddSkeletonStateEventHandler();
		}

		private void AddSkeletonStateEventHandler()
		{
			if (Skeleton.state != null)
			{
				Skeleton.state.Start += onStateStartEventHandler;
				Skeleton.state.Complete += onStateCompleteEventHandler;
				Skeleton.state.Interrupt += onStateInterruptEventHandler;
				Skeleton.state.Event += onAnimationEvent;
			}
		}
		#endregion

		#region AnimationState

		public event Spine.AnimationState.TrackEntryDelegate AnimationStart;
		public event Spine.AnimationState.TrackEntryDelegate AnimationEnd;
		public event Spine.AnimationState.TrackEntryEventDelegate AnimationEvent;

		/// <summary>
		/// Callers raise this while an animation must not be replaced. Setting it back to 0
		/// requests the appropriate animation for the next LateRun.
		/// </summary>
		public int BlockingAnimationCount
		{
			get
			{
				return m_blockingAnimationCount;
			}
			set
			{
				m_blockingAnimationCount = value;

				if (m_blockingAnimationCount == 0)
				{
					NeedAppropriateAnimation = true;
				}
			}
		}

		public bool IsPlayingBlockingAnimation
		{
			get
			{
				return BlockingAnimationCount > 0;
			}
		}

		protected bool NeedAppropriateAnimation
		{
			get
			{
				return m_needAppropriateAnimation;
			}
			set
			{
				m_needAppropriateAnimation = value;
			}
		}

		/// <summary>
		/// Does nothing while any blocking animation is counted; the request is then honored when
		/// the count returns to 0.
		/// </summary>
		public void PlayAppropriateAnimation()
		{
			if (!IsPlayingBlockingAnimation)
			{
				PlayAppropriateAnimationImpl();
			}
		}
		protected virtual void PlayAppropriateAnimationImpl()
		{

		}

		/// <summary>
		/// Also true when the Actor reports playing, which makes the pause handlers skip this
		/// animator.
		/// </summary>
		public override bool IsPlaying
		{
			get
			{
				return base.IsPlaying || Actor.IsPlaying;
			}
		}

		/// <summary>
		/// Pushing or popping requests a replay, so the new IdleAnimation value is picked up on the
		/// next LateRun.
		/// </summary>
		public void PushIdleAnimation(string animation)
		{
			m_idleAnimations.Push(animation);
			NeedAppropriateAnimation = true;
		}
		public void PopIdleAnimation()
		{
			// Popping an empty stack throws InvalidOperationException, so pops must match earlier
			// pushes.
			m_idleAnimations.Pop();
			NeedAppropriateAnimation = true;
		}

		/// <summary>
		/// Reads track 0 of the main skeleton only, the track every animation call here uses.
		/// </summary>
		public TrackEntry CurrentTrackEntry
		{
			get
			{
				return Skeleton.state.GetCurrent(0);
			}
		}

		public int GetBaseAttackId(bool air = false)
		{
			return air ? m_baseAttackIdAir : m_baseAttackIdGround;
		}

		/// <summary>
		/// Remembers which base attack played last on the ground or in the air, read back through
		/// GetBaseAttackId.
		/// </summary>
		public void SetBaseAttackId(bool air, int id)
		{
			if (air)
			{
				m_baseAttackIdAir = id;
			}
			else
			{
				m_baseAttackIdGround = id;
			}
		}

		/// <summary>
		/// Starts a tint tween from startTint to endTint that LateRun advances. The tint stays on
		/// for keepTintEnabledDuration after the tween and, if fadeOutAtEnd is set, then tweens
		/// back to startTint over fadeOutDuration with the fade-out easing.
		/// </summary>
		public void TweenTint(Color startTint, Color endTint, float duration, Math.EEasingType easingType = Math.EEasingType.Linear, float keepTintEnabledDuration = 0f, bool fadeOutAtEnd = false, Math.EEasingType fadeOuEasing = Math.EEasingType.Linear, float fadeOutDuration = 0f)
		{
			m_tintEnabled = true;
			m_tintTimer = 0f;
			m_tintDuration = duration;
			m_tintEasingType = easingType;
			m_tintStartValue = startTint;
			m_tintEndValue = endTint;
			m_tintKeepEnabledTimer = 0f;
			m_tintKeepEnabledDuration = duration + keepTintEnabledDuration;
			m_tintIsFadingOut = false;
			m_tintFadeOutAtEndEnabled = fadeOutAtEnd;
			m_tintFadeOutEasing = fadeOuEasing;
			m_tintFadeOutDuration = fadeOutDuration;

			// Applies the start color right away, so the first frame already shows it before
			// LateRun advances the tween.
			Skeleton.Tint = m_tintStartValue;
		}
		#endregion

		public void PlayAnimation(string animationName, bool Loop = false, float startAt = 0f, float delay = 0f)
		{
			m_animationInfo.Name = animationName;
			m_animationInfo.Loop = Loop;
			m_animationInfo.StartAt = startAt;
			m_animationInfo.Delay = delay;
			PlayAnimations(m_animationInfo);
		}

		/// <summary>
		/// Replaces track 0 on every mirrored skeleton with the given queue and cancels any pending
		/// appropriate-animation request, since an explicit animation was just chosen.
		/// </summary>
		public virtual void PlayAnimations(params AnimationInfo[] animations)
		{
			playAnimations(Skeleton, animations);

			if (m_darkSkeleton != null)
			{
				playAnimations(m_darkSkeleton, animations);
			}
			// The negative copy is only updated while its GameObject is active, that is, during a
			// freeze.
			if (m_negativeSkeleton != null && m_negativeSkeleton.gameObject.activeSelf)
			{
				playAnimations(m_negativeSkeleton, animations);
			}

			NeedAppropriateAnimation = false;
		}

		/// <summary>
		/// The first entry replaces track 0 and the rest are queued behind it with their delays;
		/// the array needs at least one entry, because animations[0] is read unconditionally.
		/// </summary>
		protected void playAnimations(SkeletonAnimation target, params AnimationInfo[] animations)
		{
			var first = animations[0];
			TrackEntry trackEntry = target.state.SetAnimation(0, first.Name, first.Loop);
			trackEntry.TrackTime = first.StartAt;
			for (int i = 1; i < animations.Length; ++i)
			{
				AnimationInfo animation = animations[i];
				TrackEntry trackEntryAdded = target.state.AddAnimation(0, animation.Name, animation.Loop, animation.Delay);
				trackEntryAdded.TrackTime = animation.StartAt;
			}

			// Updating by zero and applying poses the skeleton on the new animation's starting
			// frame immediately, instead of waiting for the next skeleton update.
			target.state.Update(0);
			target.state.Apply(target.Skeleton);
		}

		public void AddAnimation(string animationName, bool loop = false, float startAt = 0, float delay = 0f)
		{
			m_animationInfo.Name = animationName;
			m_animationInfo.Loop = loop;
			m_animationInfo.StartAt = startAt;
			m_animationInfo.Delay = delay;
			AddAnimations(m_animationInfo);
		}

		/// <summary>
		/// Queues behind whatever plays on track 0 of the main and dark skeletons, without touching
		/// the negative copy and without forcing a pose.
		/// </summary>
		public void AddAnimations(params AnimationInfo[] animations)
		{
			AddAnimations(Skeleton, animations);

			if (m_darkSkeleton != null)
			{
				AddAnimations(m_darkSkeleton, animations);
			}

			NeedAppropriateAnimation = false;
		}

		protected void AddAnimations(SkeletonAnimation target, params AnimationInfo[] animations)
		{
			for (int i = 0; i < animations.Length; ++i)
			{
				AnimationInfo animation = animations[i];
				TrackEntry trackEntry = target.state.AddAnimation(0, animation.Name, animation.Loop, animation.Delay);
				trackEntry.TrackTime = animation.StartAt;
			}
		}

		protected virtual void PlayBaseAttack(int attackId, int combo, bool air = false)
		{
			// The combo counter is zero-based, so combo 0 on the ground plays "OK_attack_01" and
			// combo 2 in the air plays "OK_air_attack_03".
			PlayAnimation((air ? ATTACK_AIR_PREFIX : ATTACK_PREFIX) + (combo + 1).ToString("00")); //// Starts at 1 in animations 
			SetBaseAttackId(air, attackId);
		}
		#region Pause

		/// <summary>
		/// Freezes the skeleton by zeroing its time scale, keeping the previous scale so PauseEnd
		/// can restore it.
		/// </summary>
		private void OnPauseStartEventHandler(PankapuEventArgs args)
		{
			switch (args.Priority)
			{
				case EventDispatcher.EPriority.Display:
					if (Skeleton
						&& Skeleton.gameObject.activeSelf
						&& !m_animationIsPaused
						&& !IsPlaying) // if the animator is player do nothing, the pause is managed also by the animatorManager
					{
						m_animationIsPaused = true;
						m_timeScaleBeforePause = Skeleton.state.TimeScale;
						Skeleton.state.TimeScale = 0f;
					}
					break;
			}
		}
		/// <summary>
		/// Restores the scale saved at pause start, and only if this handler was the one that
		/// paused the skeleton.
		/// </summary>
		private void OnPauseEndEventHandler(PankapuEventArgs args)
		{
			switch (args.Priority)
			{
				case EventDispatcher.EPriority.Display:
					if (Skeleton
						&& m_animationIsPaused
						&& IsPlaying) // not necessary, but ok
					{
						Skeleton.state.TimeScale = m_timeScaleBeforePause;
						m_animationIsPaused = false;
					}
					break;
			}
		}
		#endregion

		#region Spawning
		private void OnSpawnStartEventHandler(PankapuEventArgs args)
		{
			var e = args.Event as SpawnStartEvent;

			if (e.Target == Actor)
			{
				switch (args.Priority)
				{
					// When the event asks for a lookup, it resolves the spawn type from Spawns by
					// ID; Array.Find gives null when no entry matches.
					case EventDispatcher.EPriority.Modifier:
						if (e.NeedSpawnIDLookup)
						{
							e.SpawnType = Array.Find(Spawns, x => x.ID == e.LookupSpawnID);
						}
						break;

					case EventDispatcher.EPriority.Indicator:

                        // Clearing the blocking count also sets NeedAppropriateAnimation, so a
                        // respawned actor starts from a clean animation state before
                        // initializeVars resets the subclass's fields.
                        BlockingAnimationCount = 0;

						initializeVars();

						break;

					case EventDispatcher.EPriority.Display:
                        if (Skeleton)
						{
							Skeleton.gameObject.SetActive(true);
						}
						startSpawnImpl(e);
						break;
				}
			}
		}
		/// <summary>
		/// After a spawn ends, the appropriate animation is requested, then the subclass hook runs.
		/// </summary>
		private void OnSpawnEndEventHandler(PankapuEventArgs args)
		{
			var e = args.Event as SpawnEndEvent;

			if (e.Target == Actor) 
			{
				NeedAppropriateAnimation = true;
				endSpawnImpl(e);
			}
		}
		protected virtual void startSpawnImpl(SpawnStartEvent e)
		{

		}
		protected virtual void endSpawnImpl(SpawnEndEvent e)
		{

		}
		#endregion

		#region Despawning

		private void OnDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent e = args.Event as DespawnStartEvent;

			if (e.Target == Actor)
			{
				switch (args.Priority)
				{
					// A dead actor always uses its death despawn ID, whatever ID the event asks to
					// look up; a missing match leaves DespawnType null.
					case EventDispatcher.EPriority.Modifier:
						if (e.Target.IsDead)
						{
							e.DespawnType = Array.Find(Despawns, x => x.ID == getDeathDespawnID());
						}
						else if (e.NeedDespawnIDLookup)
						{
							e.DespawnType = Array.Find(Despawns, x => x.ID == e.LookupDespawnID);
						}
						break;
					case EventDispatcher.EPriority.Display:

						// Vibration settings come from the resolved despawn type, so events with
						// no matching type do not vibrate.
						if (e.DespawnType != null && e.DespawnType.Vibration.Enabled)
						{
							AutoCreationSingleton<GamePadManager>.Singleton.SetVibration(e.DespawnType.Vibration.LeftAmount, e.DespawnType.Vibration.RightAmount, e.DespawnType.Vibration.Duration);
						}
						despawnStartImpl(e);
						break;
				}
			}
		}

		private void OnDespawnEndEventHandler(PankapuEventArgs args)
		{
			var e = args.Event as DespawnEndEvent;

			if (e.Target == Actor)
			{
				// With no despawn type, the GameObject is disabled as the default.
				if (e.DespawnType == null || e.DespawnType.DisableGameObject)
				{
					if (Actor.ActorID != EActorID.Pankapu)
					{
						// Actors other than Pankapu are moved 10000 units up and 10000 units left,
						// then disabled one second later; Invoke finds disableGameObject by its
						// string name, so renaming that method breaks this.
						Position += Vector3.up * 10000 + Vector3.left * 10000;
						Invoke("disableGameObject", 1f);
					}
					else
					{
						gameObject.SetActive(false);
					}
				}

				endDespawnImpl(e);
			}
		}

		private void disableGameObject()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// For example, an actor killed with reason Anima resolves to the "Anima" entry of Despawns
		/// (1.5 s, behaviour kept); any other reason resolves to "Death".
		/// </summary>
		protected virtual string getDeathDespawnID()
		{
			if (Actor.IsDeadReason == EFeatureChangeReason.Anima)
			{
				return "Anima";
			}
			else
			{
				return DESPAWN_ID_DEATH;
			}
		}

		protected virtual void despawnStartImpl(DespawnStartEvent e)
		{

		}
		protected virtual void endDespawnImpl(DespawnEndEvent e)
		{

		}
		#endregion

		#region Health

		#region Invulnerability

		#region Blinking

		/// <summary>
		/// Number of overlapping hit invulnerabilities; blinking lasts while it is above zero.
		/// </summary>
		private float m_blinkTimer = 0f;
		private int m_blinkCount = 0;

		private void OnInvulnerabilityStartEventHandler(PankapuEventArgs args)
		{
			InvulnerabilityStartEvent e = args.Event as InvulnerabilityStartEvent;

			if (e.Target == Actor && e.InvulnerabilityType == EInvulnerabilityType.Hits && e.Reason == EFeatureChangeReason.AttackHit)
			{
                // The timer is reset only when the first invulnerability starts, so overlapping
                // ones keep the blink phase running instead of restarting it.
                if (m_blinkCount == 0)
				{
					m_blinkTimer = 0f;
				}
				m_blinkCount++;
			}
		}

		private void OnInvulnerabilityEndEventHandler(PankapuEventArgs args)
		{
			InvulnerabilityEndEvent e = args.Event as InvulnerabilityEndEvent;

			if (e.Target == Actor && e.InvulnerabilityType == EInvulnerabilityType.Hits && e.Reason == EFeatureChangeReason.AttackHit)
			{
				// Restoring alpha to 1 here covers a blink that stopped mid-phase with the
				// skeleton hidden.
				m_blinkCount--;

				Skeleton.skeleton.a = 1f; // Just in case, if the animation blink system is interrupted before returning the alpha to 1.
			}
		}
		#endregion

		#endregion
		#endregion

		#region Freeze

		// Whether or not the last analysis of the freeze states said the actor was freezed
		private bool m_freezeApplied = false;

		#region Handling TimeScale

		/// <summary>
		/// The freeze visuals are applied once on entering a freeze and removed once on leaving it,
		/// tracked by m_freezeApplied. Outside a freeze the skeleton copies the actor's time scale;
		/// during one it stays at 0.
		/// </summary>
		private void updateTimeScale()
		{
			if (Actor.IsFreezing)
			{
				// Freeze not yet applied
				if (!m_freezeApplied)
				{
					// flag that we applied freeze
					m_freezeApplied = true;
					// apply freeze
					enableFreezeState();
				}
			}
			else
			{
				// Freeze is applied
				if (m_freezeApplied)
				{
					// flag that we cancelled freeze
					disableFreezeState();
					m_freezeApplied = false;
				}

				Skeleton.state.TimeScale = Actor.TimeScale;
			}
		}
		#endregion

		private void onActorTimeScaleChangedEventHandler(object sender, EventArgs e)
		{
			updateTimeScale();
		}

		/// <summary>
		/// Stops the main skeleton on its current pose and shows a negative copy posed on the same
		/// skin, tracks and track times, with its time scale at 0 so it holds that frame.
		/// </summary>
		protected virtual void enableFreezeState()
		{
			Skeleton.state.TimeScale = 0f;
			Skeleton.Update(0);
			Skeleton.state.Apply(Skeleton.skeleton);
			if (m_negativeSkeleton == null)
			{
				// The copy is created once as a child of the main skeleton and reuses its data
				// asset; later freezes reactivate and re-pose the same object.
				GameObject negativeBody = new GameObject("NegativeBody");
				m_negativeSkeleton = negativeBody.AddComponent<SkeletonAnimation>();
				m_negativeSkeleton.skeletonDataAsset = Skeleton.skeletonDataAsset;
				Transform negativeTransform = m_negativeSkeleton.transform;
				negativeTransform.SetParent(Skeleton.transform, false);
				negativeTransform.localPosition = Vector3.zero;

				m_negativeSkeleton.gameObject.layer = 29; // NegativeBody
				m_negativeSkeleton.gameObject.AddComponent<NegativeManagerItem>();
				m_negativeSkeleton.Initialize(true);
			}

			m_negativeSkeleton.gameObject.SetActive(true);

			// Pause negative skeleton
			m_negativeSkeleton.state.TimeScale = 0f;
			// Copy skin and animation frame
			m_negativeSkeleton.skeleton.SetSkin(Skeleton.skeleton.Skin);

			var currentAnimations = Skeleton.state.Tracks;
			// Each non-null track is copied with its track time, so the copy matches the main
			// skeleton's frame on every track.
			for (int i = 0; i < currentAnimations.Count; ++i)
			{
				var animation = currentAnimations.Items[i];

				if (animation != null)
				{
					var copy = m_negativeSkeleton.state.SetAnimation(animation.TrackIndex, animation.Animation.Name, animation.Loop);
					copy.TrackTime = animation.TrackTime;
				}
			}

			// Posing at zero delta applies the copied track times without advancing them.
			m_negativeSkeleton.Update(0);
			m_negativeSkeleton.state.Apply(m_negativeSkeleton.skeleton);
		}

		/// <summary>
		/// Only hides the copy; the main skeleton's time scale is restored by updateTimeScale right
		/// after this call.
		/// </summary>
		protected virtual void disableFreezeState()
		{
			if (m_negativeSkeleton != null)
			{
				m_negativeSkeleton.gameObject.SetActive(false);
			}
		}

		#endregion

		#region State

		private void OnStateChangeEventHandler(PankapuEventArgs args)
		{
			var e = args.Event as StateChangeEvent;

			if (e.Target == Actor)
			{
				// Only entries into or exits from a freeze need the time scale re-evaluated here.
				if (Actor.IsFreezing || m_freezeApplied)
				{
					updateTimeScale();
				}
			}
		}

		#endregion

		private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;

			if (e.Target.Equals(Actor))
			{
				switch (args.Priority)
				{
					case EventDispatcher.EPriority.Display:
						{
							if (HitTintAllowed)
							{
								if (e.Reason == EFeatureChangeReason.AttackHit
									|| e.Reason == EFeatureChangeReason.ActorHit
									|| e.Reason == EFeatureChangeReason.LethalZone)
								{
									// Only damage (a negative modifier) from an attack, an actor
									// or a lethal zone flashes HitTint and fades it to transparent
									// over 0.2 s with linear easing.
									if (e.Modifier < 0)
									{
										TweenTint(HitTint, new Color(HitTint.r, HitTint.g, HitTint.b, 0f), 0.2f);
									}
								}
							}

							break;
						}
				}
			}
		}



		#region Skeleton delegate

		private void onStateStartEventHandler(TrackEntry trackEntry)
		{
			if (AnimationStart != null)
			{
				AnimationStart(trackEntry);
			}
		}

		private void onStateCompleteEventHandler(TrackEntry trackEntry)
		{
			onAnimationEndEventHandler(trackEntry);
		}

		private void onStateInterruptEventHandler(TrackEntry trackEntry)
		{
			// An entry that had already reached its end raised AnimationEnd through Complete, so
			// an interruption after that is not reported a second time.
			if (!trackEntry.IsComplete)
			{
				onAnimationEndEventHandler(trackEntry);
			}
		}
		protected virtual void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			if (AnimationEvent != null)
			{
				AnimationEvent(trackEntry, e);
			}
		}

		protected virtual void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			if (AnimationEnd != null)
			{
				AnimationEnd(trackEntry);
			}

			// Only the end of a track 0 animation asks for the appropriate animation, since all
			// animation calls here use track 0.
			if (trackEntry.TrackIndex == 0)
			{
				NeedAppropriateAnimation = true;
			}
		}
		#endregion
		#endregion

	}
}
