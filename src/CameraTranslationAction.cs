/*
 * Timed action that slides the camera from its current position to Destination. Every frame it
 * puts the camera in fixed mode at an eased point between start and destination. Duration is
 * either given or derived from Speed at start. InstantPositionUpdate is raised on start and
 * lowered on stop as a counter, so the two calls must stay paired.
 */
using UnityEngine;

namespace Pankapu
{
    public class CameraTranslationAction : TimedAction
    {
        public CameraTranslationAction()
        {
        }

        public GameCamera     Target;
        public float         Speed;
        public Vector2       Destination;
        private Vector2      m_startPosition;
        private Vector3      m_positionOffset;
        public Pankapu.Helper.Math.EEasingType EasingType = Pankapu.Helper.Math.EEasingType.CubicInOut;
        public bool               IgnoreLimits=true;

        public override EActionType Type
        {
            get { return EActionType.CameraTranslation; }
        }

        public override void InitializeVars()
        {
            Target = null;
            Speed = 0;
        }

        protected override void StartImpl()
        {
            // Duration is computed before base.StartImpl and before limits are applied. From (0,0)
            // to (6,8) at Speed 2, the distance of 10 gives Duration 5. A Speed of 0 keeps the
            // given Duration.
            if (Speed != 0)
            {
                Duration = ((Vector2)(Destination - (Vector2)Target.Position)).magnitude / Speed;
            }
            base.StartImpl();
            Target.InstantPositionUpdate++;
            m_startPosition = Target.Position;
            if (!IgnoreLimits)
            {
                // Destination is a field so it can be passed by ref and clamped in place. The
                // offset below then uses the clamped value.
                Target.ApplyLimits(ref Destination);
            }
            m_positionOffset = Destination - m_startPosition;
            // Positions the camera at the start of the curve on the starting frame, before the
            // first Run.
            updatePosition();
        }

        protected override void StopImpl()
        {
            base.StopImpl();

            Target.InstantPositionUpdate--;
        }

        public override void Run()
        {
            base.Run();
            updatePosition();
        }

        private void updatePosition()
        {
            // Each axis is eased on its own, from its start coordinate across its offset over
            // Duration, at the current Timer value.
            Vector3 position = new Vector2(Pankapu.Helper.Math.Ease(EasingType, Timer, m_startPosition.x, m_positionOffset.x, Duration)
                , Pankapu.Helper.Math.Ease(EasingType, Timer, m_startPosition.y, m_positionOffset.y, Duration));

            Target.ForceMode(GameCamera.ECameraType.Fixed, null, position , IgnoreLimits);
        }
    }
}
