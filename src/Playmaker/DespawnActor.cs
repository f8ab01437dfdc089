/*
 * A PlayMaker state that despawns its target and finishes when that actor's despawn ends. Without
 * a despawn ID it uses the first despawn listed on the target's ActorAnimator, if any. A target
 * that has neither spawned nor is spawning finishes the state at once, with no listener. OnExit
 * removes the listener only if it was added.
 */
namespace Pankapu.Playmaker
{
	using System;

	using HutongGames.PlayMaker;
	
	public class DespawnActor : FsmStateAction
	{
		public Actor Target;
		public String DespawnID;

		private bool m_hasListener;

		public override void OnEnter()
		{
			base.OnEnter();
			if (DespawnID == string.Empty)
			{
				ActorAnimator animator = this.Target.GetComponent<ActorAnimator>();
				if (animator &&	animator.Despawns.Length > 0)
				{
					DespawnID = animator.Despawns[0].ID;
				}
			}
			if (this.Target.HasSpawned
				|| this.Target.IsSpawning)
			{
				m_hasListener = true;
				// Registered before StartDespawn, so even a DespawnEnd raised during that call
				// reaches the handler.
				EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, OnDespawnEndEventHandler);
				this.Target.StartDespawn(DespawnID);
			}
			else
			{
				m_hasListener = false;
				this.Finish();
			}
		}

		public override void OnExit()
		{
			if (m_hasListener)
			{
				EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, OnDespawnEndEventHandler);
			}
			base.OnExit();
		}

		private void OnDespawnEndEventHandler(PankapuEventArgs args)
		{
			DespawnEndEvent evt = args.Event as DespawnEndEvent;
			// Despawn ends of other actors are ignored.
			if (evt.Target == this.Target)
			{
				this.Finish();
			}
		}
	}
}
