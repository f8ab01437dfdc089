/*
 * Every frame, after other updates, moves a transform so that its chosen axes track a target's
 * position plus an offset, in edit mode as well as in play.
 */
using UnityEngine;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class FollowTarget : MonoBehaviour
    {
        public Transform Transform;
        public Transform Target;

        public bool FollowYNegative;

        public bool FollowX = true;
        public bool FollowY = true;
        public bool FollowZ = false;

        public Vector3 TargetOffset;

        protected virtual void Reset()
        {
            Transform = transform;
            // By default the follower moves itself and tracks the main camera.
            Target = Camera.main.transform;  
        }

        void LateUpdate()
        {
            Vector3 localTargetOffset = TargetOffset;

            if (FollowYNegative)
            {
                // The Y offset is scaled by the target's local Y scale, so a target flipped
                // vertically mirrors it: an offset y of 2 with a scale of -1 gives -2.
                localTargetOffset.y *= Target.localScale.y;
            }

            // Axes not followed keep the follower's own value; the offset is added only on
            // followed axes.
            Transform.position = new Vector3(
                FollowX ? Target.position.x + localTargetOffset.x : Transform.position.x,
                FollowY ? Target.position.y + localTargetOffset.y : Transform.position.y,
                FollowZ ? Target.position.z + localTargetOffset.z : Transform.position.z);
        }
    }
}
