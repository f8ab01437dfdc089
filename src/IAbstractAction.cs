/*
 * A game action's contract: type, instant flag, pause and running state, start, run, stop, stopped
 * notice.
 */
using System;

namespace Pankapu
{
	public interface IAbstractAction
	{
		EActionType Type { get; }
		bool IsInstant { get; }
		EPauseType AffectedByPause { get; set; }
		bool IsChecking { get; set; }
		bool IsRunning { get; }
		event EventHandler OnStopped;
		void Run();
		bool Start();
		void Stop();
	}
}
