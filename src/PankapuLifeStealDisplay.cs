/*
 * Flies a life-steal effect along a Bezier curve from Source to Target, then grants Target
 * LifeGain life points when the follower reaches the end and deactivates itself. Curve points are
 * set in this transform's local space. Start and control points are set when the object is
 * enabled, and the target is set again on every Run so it tracks a moving Target. Source and
 * Target must be set before enabling, or updatePositions skips.
 */
using UnityEngine;

namespace Pankapu
{
[RequireComponent(typeof(BezierCurveFollower))]
public class PankapuLifeStealDisplay : GameElement
{
    public BezierCurveFollower Follower;

    public float ControlOffset = 4f;

    public int LifeGain { get; set; }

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

        this.Follower.TargetPosition = CachedTransform.InverseTransformPoint(Target.Position + TargetOffset);
    }

    private void updatePositions()
    {
        if(CachedTransform && Source != null && Target != null)
        {
            Vector3 startWorldPosition = Source.Position + SourceOffset;
            Vector3 targetWorldPosition = Target.Position + TargetOffset;

            Follower.StartPosition = CachedTransform.InverseTransformPoint(startWorldPosition);

            Vector3 distance = targetWorldPosition - startWorldPosition;
            float angle = Mathf.Atan2(distance.y, distance.x);
            // The control point sits ControlOffset from the start, turned 45 degrees from the
            // start-to-target direction. From (0,0) to (10,0) the angle becomes -45 degrees, so
            // with ControlOffset 4 the offset is (sin, cos) = (-2.83, 2.83).
            angle += (startWorldPosition.x > targetWorldPosition.x) ? Mathf.PI / 4f : - Mathf.PI / 4f;
            Vector3 controlOffset = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle)) * ControlOffset;
            Vector3 controlWorldPosition = Follower.StartPosition + controlOffset;
            Follower.ControlPosition = controlWorldPosition;

            Follower.TargetPosition = CachedTransform.InverseTransformPoint(targetWorldPosition);
        }
    }

    private void onEndReachedEventHandler(object sender, System.EventArgs e)
    {
        FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction();
        action.FeatureType = EFeatureType.LifePoints;
        action.Operation = EOperationType.Add;
        action.Target = this.Target;
        action.Reason = EFeatureChangeReason.Steal;
        action.Source = Source;
        action.BaseModifier = LifeGain;
        action.Start();

        this.gameObject.SetActive(false);
    }
}
}
