/*
 * Advances the Panoply comic one step on entering the state and pushes this action's easing and
 * duration onto the scene's controller. It then finishes at once, or waits for a timeout, a key
 * press, or both. Awake caches the controller, the skip menu and the animator on the object named
 * "PushAnyButton". OnEnter and OnExit flip that animator's "Exit" flag while a key press is
 * awaited.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Opertoon.Panoply;

using Pankapu;
using static Pankapu.Helper.Math;

namespace HutongGames.Playmaker.Actions
{
	[ActionCategory("Panoply")]
	public class PanoplyCoreIncrementStep : FsmStateAction
	{
		public bool IgnoreStepCount;
		public float AnimationDuration = 1f;
		public EEasingType AnimationEasing = EEasingType.QuadraticOut;
		public bool AnyKeyDown;
		public bool Wait = true;
		public float WaitDuration = 2f;
		public bool PlayTurnPageSound = true;

		private PanoplyController m_panoplyController;
		private Animator m_pushAnyButtonAnimator;
		private PanoplySkipMenu m_skipMenu;

		public FsmEvent FinishEvent;

		private bool m_animationTimerEnabled = false;
		private float m_animationTimerProgress = 0f;
		private float m_waitTimerProgress = 0f;


		public override void Awake()
		{
			base.Awake();

			m_panoplyController = GameObject.FindObjectOfType<PanoplyController>();

			Animator[] animators = GameObject.FindObjectsOfType<Animator>();
			for (int i = 0; i < animators.Length; i++)
			{
				// The first matching animator wins; if none matches, the field stays null and the
				// prompt toggling is skipped.
				if (animators[i].gameObject.name == "PushAnyButton")
				{
					m_pushAnyButtonAnimator = animators[i];
					break;
				}
			}

			m_skipMenu = GameObject.FindObjectOfType<PanoplySkipMenu>();
		}

		// Code that runs on entering the state.
		public override void OnEnter()
		{
			m_animationTimerEnabled = true;
			m_waitTimerProgress = 0f;

			PanoplyCore.IncrementStep(IgnoreStepCount);
			m_panoplyController.AnimationEase = AnimationEasing;
			m_panoplyController.AnimationDuration = AnimationDuration;

			// With neither waiting nor key input, the action finishes immediately without sending
			// FinishEvent.
			if (!Wait && !AnyKeyDown)
			{
				Finish();
			}
			else
			{
				if (AnyKeyDown && m_pushAnyButtonAnimator != null)
				{
					m_pushAnyButtonAnimator.SetBool("Exit", false);
				}
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			if (AnyKeyDown && m_pushAnyButtonAnimator != null)
			{
				m_pushAnyButtonAnimator.SetBool("Exit", true);
			}
		}

		// Code that runs every frame.
		public override void OnUpdate()
		{
			if (m_animationTimerEnabled)
			{
				m_animationTimerProgress += Time.deltaTime;
				if (m_animationTimerProgress > AnimationDuration)
				{
					m_animationTimerEnabled = false;
				}
			}

			// With WaitDuration 2 at 60 fps, this fires after about 120 frames; if AnyKeyDown is
			// also set, whichever comes first ends the state.
			if (Wait)
			{
				m_waitTimerProgress += Time.deltaTime;
				if (m_waitTimerProgress >= WaitDuration)
				{
                    Fsm.Event(FinishEvent);
                    Finish();
				}
			}

			// Keys are ignored while the skip menu has focus or pause is pressed, so neither turns
			// the page.
			if (AnyKeyDown && !m_skipMenu.HasFocus && Input.anyKeyDown && !PlayerPreferences.InterfaceInput.Pause.IsPressed)
            {
				if (PlayTurnPageSound)
					InterfaceSoundManager.Singleton.BookPageEmitter.Play();

                Fsm.Event(FinishEvent);
                Finish();
            }
		}
	}
}
