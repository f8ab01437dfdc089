namespace Pankapu
{
	/// <summary>
	/// A condition that listens to game events between Start and Stop and says whether it is
	/// fulfilled. An instant condition is fulfilled by a single event; others stay fulfilled while
	/// what they watch lasts.
	/// </summary>
	public abstract class AbstractCondition
	{
		private bool m_isFulfilled;

		protected AbstractCondition()
		{
			m_isFulfilled = false;
		}

		public abstract EConditionType Type { get; }
		public abstract bool IsInstant { get; }

		public abstract void Start();
		public abstract void Stop();

		/// <summary>Re-checked on each read, for conditions that compute it instead of being told.</summary>
		public bool IsFulfilled
		{
			get
			{
				CheckFulfilled();
				return m_isFulfilled;
			}
			protected set
			{
				m_isFulfilled = value;
			}
		}

		/// <summary>Recomputes IsFulfilled; conditions told by their events leave it empty.</summary>
		protected virtual void CheckFulfilled() { }
	}
}
