/*
 * Moves a small companion around the King Gelato renderer: while Fixed it does nothing, otherwise
 * it either flies to a point given to GoAway and deactivates itself there, or approaches Target
 * plus TargetOffset and then swings from side to side. During the swing its sorting order flips
 * between one above and one below the King's renderer, so it appears to circle in front of and
 * behind him. OnEnable resets all of this, including the sorting values saved in Awake.
 */
using UnityEngine;

namespace Pankapu
{
    public class KingGelatoMudjin : GameElement
    {
        #region Fields
        public float Speed = 8;
        public float Radius = 5;
        public Transform Target;
        public Vector3 TargetOffset;
        public Renderer BodyRenderer;
        public Renderer KingGelatoRenderer;
        #endregion

        #region Wariables
        private bool m_goToTarget;
        private float m_turnProgress;
        private Vector3 m_rotatePositionOffset;
        private bool m_goAway;
        private Vector3 m_goAwayPosition;
        private bool m_fronted;
        /// <summary>
        /// Saved in Awake so each enable can undo the sorting changes made while swinging.
        /// </summary>
        private int m_initialSortingLayer;
        private int m_initialSortingOrder;
        #endregion

        #region Properties
        public bool Fixed { get; set; }
        #endregion

        #region Monobehaviour
        protected override void Awake()
        {
            base.Awake();

            m_initialSortingLayer = BodyRenderer.sortingLayerID;
            m_initialSortingOrder = BodyRenderer.sortingOrder;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Target = null;
            BodyRenderer = null;
            KingGelatoRenderer = null;
        }
        #endregion

        #region Me
        public void GoAway(Vector3 targetPosition)
        {
            m_goAway = true;
            m_goAwayPosition = targetPosition;
        }
        #endregion

        #region GameElement Callback
        protected override void OnEnable()
        {
            base.OnEnable();

            // Starts pinned on every enable; it only moves after Fixed is set to false.
            Fixed = true;
            m_goAway = false;
            m_goToTarget = true;
            m_turnProgress = 0f;
            m_fronted = true;
            BodyRenderer.sortingLayerID = m_initialSortingLayer;
            BodyRenderer.sortingOrder = m_initialSortingOrder;
        }

        public override void Run()
        {
            base.Run();

            if (Fixed) { return; }

            if (m_goAway)
            {
                // Lerp by Speed * deltaTime closes a fixed share of the remaining gap each frame,
                // e.g. 8 * 0.016 is about 13%, so it slows near the point and the 0.1 threshold
                // ends the move.
                Position = Vector3.Lerp(Position, m_goAwayPosition, Speed * Time.deltaTime);

                if (Vector3.Distance(Position, m_goAwayPosition) < 0.1f)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                // Takes the King's layer once and is drawn one order above him.
                if (BodyRenderer.sortingLayerID != KingGelatoRenderer.sortingLayerID)
                {
                    BodyRenderer.sortingLayerID = KingGelatoRenderer.sortingLayerID;
                    BodyRenderer.sortingOrder = KingGelatoRenderer.sortingOrder + 1;
                }

                Vector3 targetPos = Target.position + TargetOffset;
                if (m_goToTarget)
                {
                    Position = Vector3.Lerp(Position, targetPos, Speed * Time.deltaTime);

                    // The approach ends once x is within 0.05 of the target x or left of it, so
                    // starting left of the target ends it after one frame.
                    m_goToTarget = Position.x > (targetPos.x + 0.05f);

                    // The offset left at the end of the approach is kept so the swing centres
                    // where the approach stopped.
                    m_rotatePositionOffset = Position - targetPos;
                }
                else
                {
                    m_turnProgress += Time.deltaTime * Speed;

                    // m_turnProgress is in radians; x swings by up to Radius either side while y
                    // stays fixed.
                    Position = new Vector3(targetPos.x + m_rotatePositionOffset.x + Mathf.Sin(m_turnProgress) * Radius, targetPos.y + m_rotatePositionOffset.y, Position.z);

                    // Angle in degrees within [0, 360) since m_turnProgress only grows; between 90
                    // and 270 the sine is falling, treated as the far half of the circle.
                    float angle = (m_turnProgress * Mathf.Rad2Deg) % 360;
                    if (angle > 90 && angle < 270)
                    {
                        // m_fronted makes the sorting change happen only when the angle crosses a
                        // boundary, not every frame.
                        if (m_fronted)
                        {
                            BodyRenderer.sortingOrder = KingGelatoRenderer.sortingOrder - 1;
                            m_fronted = false;
                        }
                    }
                    else
                    {
                        if (!m_fronted)
                        {
                            BodyRenderer.sortingOrder = KingGelatoRenderer.sortingOrder + 1;
                            m_fronted = true;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
