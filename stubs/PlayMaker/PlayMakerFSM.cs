// Stand-in for the PlayMaker plug-in: the component hosting an FSM; it starts on Start, updates each frame and restarts when enabled again.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	private Fsm m_fsm;

	public Fsm Fsm
	{
		get
		{
			if (m_fsm == null)
			{
				m_fsm = new Fsm(this);
			}
			return m_fsm;
		}
	}

	public string ActiveStateName { get { return Fsm.ActiveStateName; } }

	private void Start()
	{
		Fsm.Start();
	}

	private void Update()
	{
		if (enabled)
		{
			Fsm.Update();
		}
	}

	private void OnEnable()
	{
		if (Fsm.Started)
		{
			Fsm.Start();
		}
	}

	private void OnDisable()
	{
		Fsm.Stop();
	}
}
