/*
 * Base MonoBehaviour for scene elements that a GameManager drives through per-phase hooks such as
 * Run and PhysicRun. Awake caches the GameManager singleton and the Transform, and registers
 * enable and disable handlers with the EventDispatcher; Start adds the element to the manager, and
 * OnDestroy reverses both. IsPlaying combines the enabled flag kept by OnEnable and OnDisable with
 * a bitwise test of this element's pause mask against the manager's active pauses. The
 * trigger*Enabled properties let subclasses stay responsive during a pause. The transform
 * accessors and IsPlaying read the fields cached in Awake, so they need Awake to have run.
 */
using UnityEngine;

namespace Pankapu
{
	public abstract class GameElement : MonoBehaviour, IGameElement
	{
		#region Inspector fields

		/// <summary>
		/// Flags mask of pause kinds that stop this element; the default ALL means any active pause
		/// stops it.
		/// </summary>
		[EnumFlag]
		public EPauseType AffectedByPause = EPauseType.ALL;

		#endregion

		/* STATIC AREA */

		/* CLASS AREA */

		#region Protected fields

		protected GameManager m_gameManagerCached;
		protected Transform m_transform;
		/// <summary>
		/// Mirrors the enabled state through OnEnable and OnDisable so IsPlaying does not have to
		/// query Unity.
		/// </summary>
		protected bool m_isActiveAndEnabled;

		#endregion

		#region IGameElement area

		public virtual bool TriggerEnterEnabledOnPause { get { return false; } }

		public virtual bool TriggerStayEnabledOnPause { get { return false; } }

		public virtual bool TriggerExitEnabledOnPause { get { return false; } }

		public virtual bool IsPlaying
		{
			// A pause only stops the element when it shares a bit with this mask: if
			// AffectedByPause holds one flag and PauseEnabled holds a different one, the AND is 0
			// and the element keeps playing. This dereferences the manager cached in Awake.
			get { return this.m_isActiveAndEnabled && (this.AffectedByPause & this.m_gameManagerCached.PauseEnabled) == 0; }
		}

		public Transform CachedTransform { get { return this.m_transform; } }

		public virtual Vector3 Position
		{
			get
			{
				return this.m_transform.position;
			}
			set
			{
				this.m_transform.position = value;
			}
		}

		public virtual Vector3 LocalPosition
		{
			get
			{
				return this.m_transform.localPosition;
			}
			set
			{
				this.m_transform.localPosition = value;
			}
		}

		public virtual Vector3 EulerAngles
		{
			get
			{
				return this.m_transform.eulerAngles;
			}
			set
			{
				this.m_transform.eulerAngles = value;
			}
		}

		public virtual Vector3 LocalEulerAngles
		{
			get
			{
				return this.m_transform.localEulerAngles;
			}
			set
			{
				this.m_transform.localEulerAngles = value;
			}
		}

		public Vector2 ForwardDirection
		{
			get
			{
				// lossyScale is the world scale, so a parent flipped to negative x also flips the
				// reported direction; an x scale of exactly 0 reads as left.
				return this.m_transform.lossyScale.x > 0 ? Vector2.right : Vector2.left;
			}
			set
			{
				// Detaching with world position kept makes localScale equal the world scale, so
				// the sign written next is the world facing; reattaching recomputes the local
				// scale under the parent. With a parent at x -1 and a child at local 1 (world -1),
				// setting right gives local -1 after reattaching and world +1.
				Transform parent = this.m_transform.parent;
				this.m_transform.SetParent(null, true);
				// Mathf.Sign returns 1 for 0, so a value with x of 0 faces right; only the sign of
				// x is changed, the magnitude is kept.
				this.m_transform.localScale = new Vector3(
					Mathf.Sign(value.x) * Mathf.Abs(this.m_transform.localScale.x),
					this.m_transform.localScale.y,
					this.m_transform.localScale.z
				);
				this.m_transform.SetParent(parent, true);
			}
		}

		public bool LookingToTheRight
		{
			get
			{
				// Exact comparison is fine here because the getter only ever returns Vector2.right
				// or Vector2.left.
				return ForwardDirection == Vector2.right;
			}
			set
			{
				ForwardDirection = value ? Vector2.right : Vector2.left;
			}
		}

		#endregion

		#region MonoBehaviour methods

		protected virtual void OnEnable()
		{
			this.m_isActiveAndEnabled = true;
		}

		protected virtual void Awake()
		{
			// Start, IsPlaying and OnDestroy rely on this cached manager.
			this.m_gameManagerCached = InSceneSingleton<GameManager>.Singleton;

			this.CacheTransform();

			// Each handler is registered at two priorities and tells the passes apart through
			// args.Priority: the Validator pass may cancel the event, and the Indicator pass
			// applies it.
			EventDispatcher.Singleton.addEventHandler(EEventType.GameElementDisable, EventDispatcher.EPriority.Validator, this.OnGameElementDisableEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GameElementDisable, EventDispatcher.EPriority.Indicator, this.OnGameElementDisableEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.GameElementEnable, EventDispatcher.EPriority.Validator, this.OnGameElementEnableEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GameElementEnable, EventDispatcher.EPriority.Indicator, this.OnGameElementEnableEventHandler);
		}

		public void CacheTransform()
		{
			// Unity's bool conversion on Object; returns early once cached, so calling this before
			// Awake is harmless.
			if (this.m_transform)
			{
				return;
			}

			this.m_transform = this.GetComponent<Transform>();
		}

		protected virtual void Start()
		{
			// Start runs after Awake, so the manager is already cached here.
			this.m_gameManagerCached.AddElement(this);
		}

		protected virtual void OnDisable()
		{
			this.m_isActiveAndEnabled = false;
		}

		protected virtual void OnDestroy()
		{
			// These four removals match the four registrations made in Awake one for one.
			EventDispatcher.Singleton.removeEventHandler(EEventType.GameElementDisable, EventDispatcher.EPriority.Validator, this.OnGameElementDisableEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GameElementDisable, EventDispatcher.EPriority.Indicator, this.OnGameElementDisableEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.GameElementEnable, EventDispatcher.EPriority.Validator, this.OnGameElementEnableEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GameElementEnable, EventDispatcher.EPriority.Indicator, this.OnGameElementEnableEventHandler);

			// in some case this object may be destroyed before the manager, so avoid the null reference error
			if (this.m_gameManagerCached)
			{
				this.m_gameManagerCached.RemoveElement(this);
			}

			// break reference to avoid to keep alive in memory objects referenced
			this.m_gameManagerCached = null;
			this.m_transform = null;
		}

		#endregion

		#region Protected properties

		protected bool triggerEnterEnabled
		{
			// True while playing, or during a pause when a subclass opts in through
			// TriggerEnterEnabledOnPause.
			get { return this.IsPlaying || this.TriggerEnterEnabledOnPause; }
		}

		protected bool triggerStayEnabled
		{
			get { return this.IsPlaying || this.TriggerStayEnabledOnPause; }
		}

		protected bool triggerExitEnabled
		{
			get { return this.IsPlaying || this.TriggerExitEnabledOnPause; }
		}

		#endregion

		#region IRunableElement area

		public virtual bool HasPreRun { get { return false; } }
		public virtual void PreRun() { }

		public virtual bool HasPhysicPreRun { get { return false; } }
		public virtual void PhysicPreRun() { }

		public virtual bool HasPhysicRun { get { return false; } }
		public virtual void PhysicRun() { }

		/// <summary>
		/// Run is the only phase flagged true by default; GravityGameElement overrides both
		/// HasPhysicRun and PhysicRun together.
		/// </summary>
		public virtual bool HasRun { get { return true; } }
		public virtual void Run() { }

		public virtual bool HasLateRun { get { return false; } }
		public virtual void LateRun() { }

		#endregion

		#region Event handlers

		private void OnGameElementDisableEventHandler(PankapuEventArgs args)
		{
			// Every element receives every disable event, so it acts only when the event names
			// this element.
			GameElementDisableEvent gameElementDisableEvent = args.Event as GameElementDisableEvent;
			if (gameElementDisableEvent.Element == this)
			{
				switch (args.Priority)
				{
					case EventDispatcher.EPriority.Validator:
						// Marks the event cancelled when the element is already disabled.
						if (!this.enabled)
						{
							args.Event.IsCancelled = true;
						}
						break;

					case EventDispatcher.EPriority.Indicator:
						this.enabled = false;
						break;
				}
			}
		}

		private void OnGameElementEnableEventHandler(PankapuEventArgs args)
		{
			GameElementEnableEvent gameElementEnableEvent = args.Event as GameElementEnableEvent;
			if (gameElementEnableEvent.Element == this)
			{
				switch (args.Priority)
				{
					case EventDispatcher.EPriority.Validator:
						// Mirror of the disable case: the event is marked cancelled when the
						// element is already enabled.
						if (this.enabled)
						{
							args.Event.IsCancelled = true;
						}
						break;

					case EventDispatcher.EPriority.Indicator:
						this.enabled = true;
						break;
				}
			}
		}

		#endregion
	}
}
