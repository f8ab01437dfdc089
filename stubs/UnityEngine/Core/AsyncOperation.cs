// Stand-in for the engine (UnityEngine): an operation that completes over frames (scene loads, unloads).
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		private Action<AsyncOperation> m_completed;
		public bool isDone { get; private set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else m_completed += value; }
			remove { m_completed -= value; }
		}

		internal void Complete()
		{
			if (isDone) return;
			progress = 1f;
			isDone = true;
			m_completed?.Invoke(this);
		}
	}
}
