/*
 * Runs an action for Duration seconds of frame time, stopping it once Timer passes Duration, and
 * optionally calls Tick every TickInterval seconds. StartImpl seeds both timers from TimeElapsed,
 * so an action can resume partway through. A Duration or TickInterval of zero or less disables
 * that timer.
 */
using UnityEngine;

namespace Pankapu
{
	public abstract class TimedAction : PooledAbstractAction
	{
        public TimedAction()
        {
            initialize();
        }

        public override bool IsInstant
        {
            get
            {
                return false;
            }
        }

        public float Duration { get; set; }
        public float Timer { get; protected set; }
        public bool TimerEnabled { get; protected set; }
        public float TimeElapsed { get; set; }
        
		public float TickInterval { get; set; }
		public float TickTimer { get; protected set; }
        public bool TickTimerEnabled { get; protected set; }

		void initialize() {
			Timer = 0;
            TimerEnabled = false;
		}

        protected override void StartImpl()
        {
            TimerEnabled = Duration > 0;
            Timer = TimeElapsed;

			TickTimerEnabled = TickInterval > 0;
			TickTimer = TimeElapsed;

			base.StartImpl ();
		}

        public override void Run()
        {
			base.Run ();

			if (TickTimerEnabled) {
				TickTimer += Time.deltaTime;

				// The loop catches up on missed ticks: with interval 0.1 and a 0.25 frame, Tick
				// runs twice and 0.05 carries over.
				while (TickTimer > TickInterval) {
					Tick ();

					TickTimer -= TickInterval;
				}
			}

            Timer += Time.deltaTime;
            
            if (TimerEnabled && Timer > Duration)
            {
                // Clamped so Timer never reads past Duration after stopping.
                Timer = Duration;
                Stop();
            }
        }

        protected override void StopImpl()
        {
            TimerEnabled = false;
			TickTimerEnabled = false;
			base.StopImpl ();
        }

        protected virtual void Tick()
        {
        }
    }
}
