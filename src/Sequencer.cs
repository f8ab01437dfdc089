/*
 * Plays a timeline of SequencerItem entries, each enabled between its Show and Hide time, and can
 * restart the timeline every RepeatTimer seconds so that several passes overlap. Each pass is a
 * pooled TimerInfo advanced in Run. UpdateItemsStatus walks the passes and fires warnings and
 * generator starts once per pass. It also merges the enabled state that different passes give the
 * same target, then applies that state once per target. initialize runs only after Start and once
 * per enable, sorting Items first; OnDisable returns every pass to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Pankapu
{
    public class Sequencer : GameElement, ISerializationCallbackReceiver
    {
        [Serializable]
        public class Item : IComparable
        {
            public SequencerItem Target;
            /// <summary>
            /// Show and Hide are seconds on a pass's Progress scale; Order breaks ties when
            /// sorting.
            /// </summary>
            public float Show;
            public float Hide;
            public int Order;
            public Color DisplayColor = Color.green;

            public bool IsSelected;

            public Item(SequencerItem target, float show, float hide)
            {
                this.Target = target;
                this.Show = show;
                this.Hide = hide;
            }

            /// <summary>
            /// Sorts by effective show time, Show minus the target's BeforeEnabledDuration.
            /// Example: A with Show 2 and lead-in 0.5 gives 1.5, B with Show 1.8 and no lead-in
            /// gives 1.8, so A comes first; equal values fall back to Order.
            /// </summary>
            public int CompareTo(object obj)
            {
                Item item = obj as Item;

                // Durations are recomputed on both targets so the comparison uses current lead-in
                // values.
                this.Target.ComputeDurations();
                item.Target.ComputeDurations();

                float otherBasedShow = item.Show - item.Target.BeforeEnabledDuration;
                float basedShow = this.Show - this.Target.BeforeEnabledDuration;

                if (otherBasedShow != basedShow)
                {
                    return otherBasedShow > basedShow ? -1 : 1;
                }
                else
                {
                    return this.Order - item.Order;
                }
            }
        }

        public float InitialDelay = 0;
        /// <summary>
        /// Period between pass starts; the setter clamps it at 0, and 0 turns repeating off in Run.
        /// </summary>
        [SerializeField] float m_repeatTimer = 1;
        public float RepeatTimer
        {
            get { return m_repeatTimer; }
            set { m_repeatTimer = Mathf.Max(0, value); }
        }

		[SerializeField] float m_duration = 1;
		[SerializeField] bool m_durationSetted = false;
		/// <summary>
		/// Length of one pass, at least 0.1; the setter also marks it as set, so OnAfterDeserialize
		/// stops overriding it.
		/// </summary>
		public float Duration { get { return m_duration; } set { m_durationSetted = true; m_duration = Mathf.Max( 0.1f, value ); } }

		public Item[] Items = new Item[0];
		/// <summary>
		/// Time since the last pass started; it begins at minus InitialDelay.
		/// </summary>
		private float m_repeatTimerProgress = 0;
		/// <summary>
		/// Zero or below: minus the longest BeforeEnabledDuration among items, so the next pass
		/// starts early enough for its first warnings.
		/// </summary>
		private float m_repeatTimerStartValue = 0;

		public bool DisableAtEnd = false;

		private bool m_hasStarted = false;
		private bool m_isInitialized = false;

		/// <summary>
		/// One pass through the timeline: its progress plus the bookkeeping that keeps each warning
		/// and generator start to one per pass; Clear resets it for reuse from the pool.
		/// </summary>
		public class TimerInfo
		{
			public float Progress = 0;
			public int LastGeneratorIndex = -1;
			public int LastBeforeEnableWarningIndex = -1;
			public int LastBeforeDisableWarningIndex = -1;
			public HashSet<int> TriggeredDisableWarnings = new HashSet<int>();
			public HashSet<int> TriggeredGenerators = new HashSet<int>();

			public TimerInfo()
			{
				this.Clear();
			}

			public void Clear()
			{
				this.Progress = 0;
				this.LastGeneratorIndex = -1;
				this.LastBeforeEnableWarningIndex = -1;
				this.LastBeforeDisableWarningIndex = -1;
				this.TriggeredDisableWarnings.Clear();
				this.TriggeredGenerators.Clear();
			}
		}

		public List<TimerInfo> Timers = new List<TimerInfo>();
		private Queue<TimerInfo> m_timersPool = new Queue<TimerInfo>();

		public float Snap = 0.1f;

		private int m_sequencerItemsCount = 0;
		private List<SequencerItem> m_sequencerItems = new List<SequencerItem>();

		/// <summary>
		/// Reuses a pooled pass when one is free, clearing it first, or creates a new one.
		/// </summary>
		private TimerInfo GetTimerInfo()
		{
			if( m_timersPool.Count == 0 )
			{
				return new TimerInfo();
			}

			TimerInfo timerInfo = m_timersPool.Dequeue();
			timerInfo.Clear();

			return timerInfo;
		}

		private void FreeTimeInfo( TimerInfo timer )
		{
			m_timersPool.Enqueue( timer );
		}

        #region Unity API

        public void OnAfterDeserialize()
        {
            if (!m_durationSetted)
            {
                // A Duration never set follows RepeatTimer; the setter raises the flag, so this
                // happens only until Duration is first set.
                this.Duration = this.RepeatTimer;
            }
        }

        public void OnBeforeSerialize()
        {

        }

        protected override void OnEnable()
        {
            base.OnEnable();

			initialize();
        }
		private void initialize()
		{
			// An OnEnable before the first Start does nothing and Start runs it; OnDisable clears
			// m_isInitialized, so each later enable rebuilds state.
			if( !m_hasStarted || m_isInitialized ) return;

			m_isInitialized = true;

			m_repeatTimerStartValue = 0;
			m_sequencerItemsCount = 0;
			m_sequencerItems.Clear();
			// The sort is required: the before-enable warning index only moves forward, so items
			// must be in effective show order.
			Array.Sort( this.Items );
			for( int i = 0; i < this.Items.Length; i++ )
			{
				var item = this.Items[i];

				item.Target.ComputeDurations();
				// Example: lead-ins of 0.3 and 0.8 leave the start value at -0.8.
				m_repeatTimerStartValue = Mathf.Min( m_repeatTimerStartValue, -item.Target.BeforeEnabledDuration );

				if( !m_sequencerItems.Contains( item.Target ) )
				{
					m_sequencerItems.Add( item.Target );
					m_sequencerItemsCount++;
				}
			}

			m_repeatTimerProgress = -this.InitialDelay;
			var timerInfo = this.GetTimerInfo();
			timerInfo.Progress = -this.InitialDelay;
			this.Timers.Add( timerInfo );

			int timersCount = this.Timers.Count;
			// Statuses are evaluated at once, so items take their initial state without waiting
			// for the first Run.
			this.UpdateItemsStatus( timersCount );
		}

		protected override void Start()
		{
			base.Start();

			m_hasStarted = true;

			initialize();
        }

        protected override void OnDisable()
        {
			base.OnDisable();

			int timersCount = this.Timers.Count;
			for( int i = 0; i < timersCount; i++)
			{
				this.FreeTimeInfo( this.Timers[i] );
			}
			this.Timers.Clear();
			m_isInitialized = false;
        }

        public override void Run()
        {
			base.Run();

			m_repeatTimerProgress += Time.deltaTime;

			int timersCount = this.Timers.Count;
			for( int i = 0; i < timersCount; i++ )
			{
				this.Timers[i].Progress += Time.deltaTime;
			}
			
			if( m_repeatTimer > 0 )
			{
				// Example: repeat 3 and start value -0.5 start a pass once the repeat progress
				// passes 2.5; the new pass begins slightly negative, so lead-in warnings fire
				// before Show. The loop starts several passes if a long frame crosses more than
				// one period.
				while( m_repeatTimerProgress > m_repeatTimer + m_repeatTimerStartValue )
				{
					TimerInfo timer = this.GetTimerInfo();
					timer.Progress = m_repeatTimerProgress - m_repeatTimer;
					this.Timers.Add( timer );
					timersCount++;

					m_repeatTimerProgress -= m_repeatTimer;
				}
			}

			for( int i = 0; i < m_sequencerItemsCount; i++ )
			{
				// Cleared each frame, so the first pass writing a target this frame sets its base
				// status and later passes only merge into it.
				m_sequencerItems[i].Status.Initialized = false;
			}
			this.UpdateItemsStatus( timersCount );
        }

		private void UpdateItemsStatus( int timersCount )
		{
			// Walks backwards, newest pass first, so RemoveAt does not shift passes not yet
			// visited.
			for( int j = timersCount - 1; j >= 0; j-- )
			{
				TimerInfo d = this.Timers[j];
				for( int i = 0; i < this.Items.Length; i++ )
				{
					Item item = this.Items[i];

					float actualShow = item.Show - item.Target.BeforeEnabledDuration;
					float actualHide = item.Hide - item.Target.BeforeDisabledDuration;


					// A warning fires once per pass and item.
					if( d.Progress > actualHide && d.TriggeredDisableWarnings.Add( i ) )
					{
						item.Target.ThrowWarningBeforeDisabledStart( d.Progress - actualHide );
						d.LastBeforeDisableWarningIndex = i;
					}

					// The enable warning index only moves forward, which relies on the sorted order.
					if( d.Progress > actualShow && i > d.LastBeforeEnableWarningIndex )
					{
						item.Target.ThrowWarningBeforeEnabledStart( d.Progress - actualShow, item.Hide - item.Show );
						d.LastBeforeEnableWarningIndex = i;
					}

					if( item.Target.IsGenerator )
					{
						// Generators are started once per pass at Show and are never disabled
						// here.
						if( d.Progress >= item.Show && d.TriggeredGenerators.Add( i ) )
						{
							item.Target.SetIsSequenceEnabled( true, d.Progress - item.Show, item.Hide - item.Show );
							d.LastGeneratorIndex = i;
						}
					}
					else if( d.Progress >= item.Hide )
					{
						// Hide is checked before Show, so a pass past Hide reports the target
						// disabled with the time since Hide.
						SetSequencerItemStatus( item.Target, false, d.Progress - item.Hide, item.Hide - item.Show );
					}
					else if( d.Progress >= item.Show )
					{
						SetSequencerItemStatus( item.Target, true, d.Progress - item.Show, item.Hide - item.Show );
					}
				}

				if( d.Progress > m_duration )
				{
					// A pass ends once its progress passes Duration. DisableAtEnd turns the
					// component off, and OnDisable then frees the remaining passes.
					this.Timers.RemoveAt( j );
					this.FreeTimeInfo( d );
					
					if( DisableAtEnd )
					{
						this.enabled = false;
					}
				}
			}

			// Applies the merged status once per distinct target, only for targets some pass wrote
			// this frame.
			for( int i = 0; i < m_sequencerItemsCount; i++ )
			{
				var item = m_sequencerItems[i];
				if( item.Status.Initialized )
				{
					var status = item.Status;
					item.SetIsSequenceEnabled( status.Enabled, status.Time, status.Duration );
				}
			}
		}

		/// <summary>
		/// Merges one pass's status into the target's status for this frame. Enabled beats
		/// disabled. Between equal states, the smaller time, meaning the most recent transition,
		/// wins. Example: one pass enabled 0.4 s ago and another 1.2 s ago leave 0.4.
		/// </summary>
		private void SetSequencerItemStatus( SequencerItem target, bool enabled, float time, float duration )
		{
			var status = target.Status;

			if( !status.Initialized )
			{
				status.Enabled = enabled;
				status.Time = time;
				status.Duration = duration;
				status.Initialized = true;
			}
			else
			{
				if( ( !status.Enabled && !enabled && time < status.Time ) || ( !status.Enabled && enabled ) || ( status.Enabled && enabled && time < status.Time ) )
				{
					status.Enabled = enabled;
					status.Time = time;
					status.Duration = duration;
				}
			}
		}

		#endregion Unity API
	}
}
