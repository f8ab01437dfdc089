// Stand-in for the Panoply comic player (Opertoon.Panoply): the step counter of a comic scene and its start/end notices (no drawing).
using System;
using UnityEngine;

namespace Opertoon.Panoply
{
	public static class PanoplyCore
	{
		public static int targetStep;

		// Moves to the next step (past the last one only when the step count is ignored); reaching the
		// last step of the running comic raises PanoplyController.EndReached.
		public static void IncrementStep(bool ignoreStepCount = false)
		{
			var controller = PanoplyController.Current;
			int last = controller != null ? controller.stepCount - 1 : int.MaxValue;
			if (!ignoreStepCount && targetStep >= last) return;
			targetStep++;
			if (targetStep >= last) PanoplyController.RaiseEndReached(controller);
		}
	}

	public class PanoplyController : MonoBehaviour
	{
		public static event EventHandler Started, EndReached;

		public int stepCount = 1;
		public float AnimationDuration = 1f;
		// The easing the game picks for the page moves (the game's own easing enum).
		public Enum AnimationEase;

		public static PanoplyController Current { get; private set; }

		private void Start()
		{
			Current = this;
			PanoplyCore.targetStep = 0;
			Started?.Invoke(this, EventArgs.Empty);
		}

		private void OnDestroy()
		{
			if (Current == this) Current = null;
		}

		internal static void RaiseEndReached(PanoplyController controller)
		{
			EndReached?.Invoke(controller, EventArgs.Empty);
		}
	}

	public class PanoplySkipMenu : MonoBehaviour
	{
		public bool HasFocus;
	}
}
