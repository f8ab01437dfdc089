/*
 * Moves the map cursor along a series of points at a constant speed and keeps the current
 * chapter's background scrolled to follow it. StartMoving stores the points, computes an
 * approximate path length, resets the timer and sets the duration to that length divided by Speed.
 * Each frame, Update advances the timer, turns it into a distance along the points and places the
 * cursor through SetLocalPosition, which also recomputes the chapter's ScrollValue. Once the timer
 * reaches the duration, the cursor snaps to the last point and IsMoving is cleared.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
    public class BookMenuMapPageMapCursor : MonoBehaviour
    {
        public BookMenuMapPageMap Map;
        public RectTransform Transform;
        public float Speed = 15;

        public bool IsMoving
        {
            get { return this.m_isMoving; }
            private set { this.m_isMoving = value; }
        }
        private bool m_isMoving;

        /// <summary>
        /// Elapsed time and total time of the current move; both are reset by StartMoving.
        /// </summary>
        private float m_isMovingTimerProgress ;
        private float m_isMovingTimerDuration;
        private Vector2[] m_points;
        private float m_length;
        public void SetLocalPosition(Vector3 position)
        {
            this.Transform.localPosition = position;

            var rect = this.Map.CurrentChapter.Background.rectTransform.rect;
            var uvRect = this.Map.CurrentChapter.Background.uvRect;

            // Overflow is how much wider the full background is than the visible rect; a uvRect
            // width of 1 makes this zero, and that axis then stays centred.
            var overflowWidth = (rect.width / uvRect.width) - rect.width;
            var overflowHeight = (rect.height / uvRect.height) - rect.height;

            // Scroll is 0.5 plus the cursor's zoomed offset as a share of the overflow, with no
            // clamping here: an anchored x of 100 at Zoom 1 with an overflow of 400 gives 0.75.
            this.Map.CurrentChapter.ScrollValue = new Vector2(
                 0.5f + (overflowWidth != 0f ? this.Transform.anchoredPosition.x * this.Map.CurrentChapter.Zoom / overflowWidth : 0f),
                 0.5f + (overflowHeight != 0f ? this.Transform.anchoredPosition.y * this.Map.CurrentChapter.Zoom  / overflowHeight : 0f)
                );
        }
        void Update()
        {
            if (this.IsMoving)
            {
                this.m_isMovingTimerProgress += Time.deltaTime;
                if (this.m_isMovingTimerProgress >= m_isMovingTimerDuration)
                {
                    this.SetLocalPosition(this.m_points[this.m_points.Length - 1]);
                    this.IsMoving = false;
                }
                else
                {
                    var progress = m_isMovingTimerProgress.Linear(0, 1, this.m_isMovingTimerDuration, true);
                    // The timer's progress is scaled by m_length into a distance along the stored
                    // points.
                    var effectiveDistance = progress * this.m_length;
                    float distance = 0;
                    for (int i = 0 ; i < this.m_points.Length - 1 ; ++i)
                    {
                        float partLength = Vector2.Distance(this.m_points[i], this.m_points[i + 1]);
                        // Segment lengths are summed until the target distance falls inside one
                        // segment: with points (0,0), (10,0), (10,10) and a distance of 15, the
                        // first segment brings the sum to 10 and the second is lerped at 0.5,
                        // giving (10,5).
                        if (distance + partLength >= effectiveDistance)
                        {
                            this.SetLocalPosition(Vector2.Lerp(this.m_points[i], this.m_points[i + 1], (effectiveDistance - distance) / partLength));
                            break;
                        }
                        else
                            distance += partLength;
                    }
                }
            }
        }
        public void StartMoving(Vector2[] points)
        {
            this.IsMoving = true;
            this.m_points = points;
            this.m_length = Math.ComputeApproximativeBezierCurveLength(points);
            this.m_isMovingTimerProgress = 0;
            // Duration keeps the speed constant: a length of 30 at Speed 15 gives a 2-second move.
            this.m_isMovingTimerDuration = this.m_length / this.Speed;
        }
    }
}
