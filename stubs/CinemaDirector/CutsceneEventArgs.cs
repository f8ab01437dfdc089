// Stand-in for the CinemaDirector plug-in (cutscene player): the arguments and handler of a cutscene's events, and its play state.
using System;

namespace CinemaDirector
{
	public class CutsceneEventArgs : EventArgs
	{
	}

	public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

	public enum CutsceneState
	{
		Inactive,
		Playing,
		Paused
	}
}
