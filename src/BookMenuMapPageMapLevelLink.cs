/*
 * Draws a UI ribbon along a curve sampled from StartPoint, ControlPoint and EndPoint, with a fade
 * at its leading end driven by LineProgress. Setting any of the three points resets LineProgress
 * to 1 and marks the vertices dirty. OnPopulateMesh then resamples the curve into Points,
 * refreshes CurveLength and emits two vertices per sample, one on each side of the line, plus two
 * triangles for each segment between samples. The UV x coordinate grows with the distance
 * travelled divided by Size, so the texture repeats along the ribbon, while UV y runs across its
 * width.
 */
using UnityEngine;
using UnityEngine.UI;
using Pankapu.Helper;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class BookMenuMapPageMapLevelLink : MaskableGraphic
    {
        public Texture Texture;

        /// <summary>
        /// Falls back to the material's texture and then to the built-in white texture when no
        /// Texture is assigned.
        /// </summary>
        public override Texture mainTexture
        {
            get
            {
                if (this.Texture == null)
                {
                    if (this.material != null && this.material.mainTexture != null)
                        return this.material.mainTexture;
                    else return s_WhiteTexture;
                }
                else
                    return this.Texture;
            }
        }

        /// <summary>
        /// Size is both the ribbon width and the target spacing between samples; FadeSize is the
        /// length of the fading tip; MinimumAlpha is the lowest alpha the fade can reach.
        /// </summary>
        public float Size = .7f;
        public float FadeSize = .5f;
        public float MinimumAlpha = .2f;

        [SerializeField,HideInInspector]
        private Vector2 m_startPoint;
        public Vector2 StartPoint
        {
            get { return this.m_startPoint; }
            set
            {
                this.m_startPoint = value;
                this.UpdateDisplay();
            }
        }

        [SerializeField, HideInInspector]
        private Vector2 m_endPoint;
        public Vector2 EndPoint
        {
            get { return this.m_endPoint; }
            set
            {
                this.m_endPoint = value;
                this.UpdateDisplay();
            }
        }
        [SerializeField, HideInInspector]
        private Vector2 m_controlPoint;
        public Vector2 ControlPoint
        {
            get { return this.m_controlPoint; }
            set
            {
                this.m_controlPoint = value;
                this.UpdateDisplay();
            }
        }

        [SerializeField, HideInInspector]
        private Vector3[] m_points;
        public Vector3[] Points
        {
            get { return m_points; }
        }

        public float CurveLength { get; private set; }

        private float m_lineProgress;
        public float LineProgress
        {
            get { return this.m_lineProgress; }
            set
            {
                // Skipping equal values avoids rebuilding the mesh when nothing has changed.
                if (this.m_lineProgress == value)
                    return;
                this.m_lineProgress = value;
                this.SetVerticesDirty();
            }
        }

        private void UpdateDisplay()
        {
            this.LineProgress = 1;
            this.SetVerticesDirty();
        }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            // Sample count is the approximate curve length divided by Size, rounded and kept at
            // two or more: a length of 7 with Size 0.7 gives 10 points.
            float pointsQuantity = Math.ComputeApproximativeBezierCurveLength(this.StartPoint, this.ControlPoint, this.EndPoint, 50) / this.Size;
            this.m_points = Math.GetBezierPointsV3(this.StartPoint, this.ControlPoint, this.EndPoint, Mathf.Max(2, Mathf.RoundToInt(pointsQuantity)));
            this.CurveLength = Math.ComputeApproximativeBezierCurveLength(this.m_points);


            // lengthSum is the distance up to which the line stays fully opaque: LineProgress 1
            // gives CurveLength, while 0 gives -FadeSize, so every point fades.
            float lengthSum = this.LineProgress * (this.CurveLength + this.FadeSize) - this.FadeSize;
            
            bool fadeStarted = false;
            float fadeSum = 0;

            float currentLengthSum = 0;
            int vertexIndex = 0;

            float prevXOffset = 0;

            // The end points need a neighbour, so at least two points are sampled above.
            for (int i = 0; i < this.m_points.Length; ++i)
            {
                // Distance to the next sample; it is zero at the last sample.
                float currentPointLength = i < this.Points.Length - 1 ? Vector2.Distance(this.Points[i], this.Points[i + 1]) : 0;
                var point = this.m_points[i];

                float rotation = 0;
                if (i == 0)
                {
                    var next = this.m_points[i + 1];
                    rotation = Mathf.Atan2(point.y - next.y, point.x - next.x);
                }
                else if (i == this.m_points.Length - 1)
                {
                    var prev = this.m_points[i - 1];
                    rotation = Mathf.Atan2(prev.y - point.y, prev.x - point.x);
                }
                else
                {
                    var next = this.m_points[i + 1] ;
                    var prev = this.m_points[i - 1];

                    // This reduces to prev - next, so inner samples are oriented along the chord
                    // between their two neighbours.
                    var vec = prev - point - (next - point);

                    rotation = Mathf.Atan2(vec.y, vec.x);
                }

                Color color = Color.white;

                // Fading starts at the first segment that crosses lengthSum. Alpha is 1 - fadeSum
                // / (lengthSum + FadeSize) * (1 - MinimumAlpha), clamped to [MinimumAlpha, 1]:
                // with lengthSum 10, FadeSize 0.5, MinimumAlpha 0.2 and fadeSum 2.1, alpha is 1 -
                // 0.2 * 0.8 = 0.84.
                if (currentLengthSum + currentPointLength > lengthSum)
                {
                    if (!fadeStarted)
                    {
                        fadeSum = currentPointLength - (lengthSum - currentLengthSum);
                        fadeStarted = true;
                    }
                    else
                        fadeSum += currentPointLength;
                    
                    var alpha = Mathf.Max(this.MinimumAlpha, Mathf.Min(1, 1 - (fadeSum / (lengthSum + this.FadeSize) * (1 - this.MinimumAlpha))));
                    color.a = alpha;
                }
                
                currentLengthSum += currentPointLength;

                // (sin, -cos) of the rotation is perpendicular to the direction (cos, sin), so the
                // left and right vertices sit Size/2 on either side of the sample.
                Vector3 left = new Vector3(
                    point.x + Mathf.Sin(rotation) * this.Size / 2f,
                    point.y - Mathf.Cos(rotation) * this.Size / 2f
                );
                vh.AddVert(left, color, new Vector2(prevXOffset,0));

                Vector3 right = new Vector3(
                    point.x - Mathf.Sin(rotation) * this.Size / 2f,
                    point.y + Mathf.Cos(rotation) * this.Size / 2f
                );
                vh.AddVert(right, color, new Vector2(prevXOffset, 1));
                if ( i < this.m_points.Length - 1) {
                    prevXOffset += (this.m_points[i + 1] - point).magnitude / Size;
                }

                // From the second sample on, the previous vertex pair and the current pair form a
                // quad: two triangles over indices vertexIndex to vertexIndex + 3.
                if (i > 0)
                {
                    vh.AddTriangle(vertexIndex, vertexIndex + 1, vertexIndex + 2);
                    vh.AddTriangle(vertexIndex + 1, vertexIndex + 3, vertexIndex + 2);
                    vertexIndex += 2;
                }
            }
        }

    }
}
