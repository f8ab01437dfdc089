/*
 * A PlayMaker action that waits for a named Spine animation event on a skeleton, then sends
 * TrueEvent and finishes. If the skeleton's animation state already exists, it subscribes at once.
 * Otherwise it waits for StateCreated, unsubscribes from that, and then subscribes to the state's
 * events. The two flags record which subscription is live so that OnExit removes that one.
 */
using HutongGames.PlayMaker;
using Spine.Unity;
using Spine;
using System;

namespace Pankapu.Playmaker
{
	public class SpineAnimationEventCondition : FsmStateAction
	{
		public SkeletonAnimation Skeleton;
		public string SpineEvent;
		public FsmEvent TrueEvent;

		private bool m_listenToStateCreated;
		private bool m_listenToEvent;

		public override void OnEnter()
		{
			base.OnEnter();
			if (Skeleton.state != null)
			{
				m_listenToEvent = true;
				Skeleton.state.Event += onSkeletonEvent;
			}
			else
			{
				m_listenToStateCreated = true;
				Skeleton.StateCreated += onSkeletonStateCreatedEventHandler;
			}
		}

		private void onSkeletonStateCreatedEventHandler(object sender, EventArgs e)
		{
			Skeleton.StateCreated -= onSkeletonStateCreatedEventHandler;
			m_listenToStateCreated = false;

			m_listenToEvent = true;
			Skeleton.state.Event += onSkeletonEvent;
		}

		public override void OnExit()
		{
			base.OnExit();

			if (m_listenToStateCreated) { Skeleton.StateCreated -= onSkeletonStateCreatedEventHandler; }
			if (m_listenToEvent) { Skeleton.state.Event -= onSkeletonEvent; }
		}
		
		private void onSkeletonEvent(TrackEntry trackEntry, Event e)
		{
			if (e.Data.Name == SpineEvent)
			{
				Fsm.Event(TrueEvent);
				Finish();
			}
		}
	}
}
