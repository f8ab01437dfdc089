/*
 * Moves a display along a bezier path from Source to Target. On arrival it starts a
 * FeatureChangeAction that adds ActionPointsGain action points to Target as a steal from Source,
 * then deactivates itself. The path is laid out in this transform's local space on Start and on
 * enable. Run keeps the path's end on Target's current position, so a moving target is still
 * reached. Source and Target must be set before the object is enabled.
 */
using UnityEngine;

using System;

namespace Pankapu
{
	[RequireComponent(typeof(BezierCurveFollower))]
	public class SpaceChiiActionPointsStealDisplay : GameElement
	{
		public BezierCurveFollower Follower;
		public float ControlOffset = 4f;

		public int ActionPointsGain { get; set; }
		public IGameElement Source { get; set; }
		public Vector3 SourceOffset { get; set; }
		public IGameElement Target { get; set; }
		public Vector3 TargetOffset { get; set; }

		protected override void Awake()
		{
			base.Awake();

			Follower.EndReached += onEndReachedEventHandler;
		}

		protected override void Start()
		{
			base.Start();

			updatePositions();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			updatePositions();
		}

		public override void Run()
		{
			base.Run();

			Follower.TargetPosition = CachedTransform.InverseTransformPoint(Target.Position + TargetOffset);
		}

		private void updatePositions()
		{
			if (CachedTransform && Source != null && Target != null)
			{
				var sourcePos = Source.Position + SourceOffset;
				var targetPos = Target.Position + TargetOffset;

				Follower.StartPosition = CachedTransform.InverseTransformPoint(sourcePos);

				var diff = targetPos - sourcePos;
				float angle = Mathf.Atan2(diff.y, diff.x);

				// Example: a source at (0,0) and a target at (10,0) give an angle of 0, then minus
				// a quarter pi. Sin and cos give about (-0.71, 0.71), so with ControlOffset 4 the
				// control point sits about (-2.83, 2.83) from the start.
				angle += (sourcePos.x > targetPos.x) ? Mathf.PI / 4f : -Mathf.PI / 4f;

				var control = Follower.StartPosition + new Vector3(Mathf.Sin(angle), Mathf.Cos(angle)) * ControlOffset;

				Follower.ControlPosition = control;
				Follower.TargetPosition = CachedTransform.InverseTransformPoint(targetPos);
			}
		}

		private void onEndReachedEventHandler(object sender, EventArgs e)
		{
			var action = ActionPool<FeatureChangeAction>.GetAction();

			action.FeatureType = EFeatureType.ActionPoints;
			action.Operation = EOperationType.Add;
			action.Target = Target;
			action.Reason = EFeatureChangeReason.Steal;
			action.Source = Source;
			action.BaseModifier = ActionPointsGain;

			action.Start();

			gameObject.SetActive(false);
		}
	}
}
