// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker): base of a state's actions and their lifecycle.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class FsmStateAction
	{
		public Fsm Fsm { get; private set; }
		public FsmState State { get; private set; }
		public GameObject Owner { get { return Fsm != null ? Fsm.GameObject : null; } }
		public bool Finished { get; internal set; }

		internal void Init(Fsm fsm, FsmState state)
		{
			Fsm = fsm;
			State = state;
		}

		/// <summary>
		/// This stub's Fsm never calls Reset. PlayMaker calls it from its editor.
		/// </summary>
		public virtual void Reset() { }
		public virtual void Awake() { }
		public virtual void OnEnter() { }
		public virtual void OnUpdate() { }
		public virtual void OnExit() { }

		public void Finish()
		{
			Finished = true;
		}

		public void Event(FsmEvent fsmEvent)
		{
			if (Fsm != null)
			{
				Fsm.Event(fsmEvent);
			}
		}
	}
}
