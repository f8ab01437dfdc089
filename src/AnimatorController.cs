using System;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Drives an engine Animator for an effect or a small animated object. Its clips call
	/// TriggerEvent at their key frame (raising OnEvent) and Disable at their end (raising Disabled
	/// and, unless a subclass hides itself instead, deactivating the object, which hands it back to
	/// its pool). Pauses stack like SkeletonAnimationController's, and Speed scales the animator.
	/// </summary>
	public class AnimatorController : GameElement
	{
		#region Inner Types

		public class AnimatorEvent : EventArgs
		{
			public string Name { get; set; }
		}

		public delegate void AnimatorEventHandler(AnimatorController sender, AnimatorEvent e);

		#endregion

		#region Inspector fields

		public Animator Animator;
		public Actor LinkedActor;

		#endregion

		#region Events

		public event EventHandler Disabled;
		public event AnimatorEventHandler OnEvent;

		#endregion

		#region Private fields

		private int m_pauseCount;
		private float m_speed = 1f;
		private EventArgs m_eventArgs = new EventArgs();
		private AnimatorEvent m_animatorEvent = new AnimatorEvent();

		#endregion

		#region Properties

		/// <summary>Play speed of the animator, held at 0 while paused.</summary>
		public float Speed
		{
			get
			{
				return m_speed;
			}
			set
			{
				m_speed = value;
				if (m_pauseCount == 0 && Animator)
				{
					Animator.speed = m_speed;
				}
			}
		}

		public bool IsPaused
		{
			get { return m_pauseCount > 0; }
		}

		#endregion

		#region MonoBehaviour methods

		protected override void Awake()
		{
			base.Awake();

			if (!Animator)
			{
				Animator = GetComponent<Animator>();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, onPauseStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, onPauseEndEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, onPauseStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, onPauseEndEventHandler);

			// No PauseEnd can arrive once unsubscribed, so every pause is dropped here.
			if (m_pauseCount > 0)
			{
				m_pauseCount = 0;
				if (Animator)
				{
					Animator.speed = m_speed;
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Animator = null;
			LinkedActor = null;
			Disabled = null;
			OnEvent = null;
		}

		#endregion

		#region Animator

		public void SetBool(string name, bool value)
		{
			Animator.SetBool(name, value);
		}

		/// <summary>Called by a clip at its key frame.</summary>
		public void TriggerEvent(string name)
		{
			m_animatorEvent.Name = name;
			if (OnEvent != null)
			{
				OnEvent(this, m_animatorEvent);
			}
		}

		/// <summary>Called by a clip at its end; listeners hear it once the object is done.</summary>
		public void Disable()
		{
			disableImpl();

			if (Disabled != null)
			{
				Disabled(this, m_eventArgs);
			}
		}

		/// <summary>Deactivates the object; subclasses that stay active hide themselves instead.</summary>
		protected virtual void disableImpl()
		{
			gameObject.SetActive(false);
		}

		#endregion

		#region Pause

		/// <summary>The first Pause freezes the animator; the matching last Resume restarts it.</summary>
		public void Pause()
		{
			if (m_pauseCount++ == 0 && Animator)
			{
				Animator.speed = 0f;
			}
		}

		public void Resume()
		{
			if (m_pauseCount > 0 && --m_pauseCount == 0 && Animator)
			{
				Animator.speed = m_speed;
			}
		}

		private void onPauseStartEventHandler(PankapuEventArgs args)
		{
			PauseStartEvent ev = (PauseStartEvent)args.Event;

			if ((ev.PauseType & AffectedByPause) != 0)
			{
				// A cut-scene pause leaves running the effects of an actor the cut-scene targets.
				if (!LinkedActor || ev.PauseType != EPauseType.CutScene || !LinkedActor.TargetedByCutScene)
				{
					Pause();
				}
			}
		}

		private void onPauseEndEventHandler(PankapuEventArgs args)
		{
			PauseEndEvent ev = (PauseEndEvent)args.Event;

			if ((ev.PauseType & AffectedByPause) != 0)
			{
				Resume();
			}
		}

		#endregion
	}
}
