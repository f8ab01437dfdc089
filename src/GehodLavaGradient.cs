/*
 * Builds a three-column quad strip of Size, shifted by Offset, for the renderer. The two outer
 * columns are GradientSize wide and map the first and last GradientUV of the texture's U range, so
 * the edges keep a fixed width while the middle column stretches. updateDisplay runs from Awake.
 */
using UnityEngine;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class GehodLavaGradient : GameElement
    {
        public MeshFilter MeshFilter;
        public MeshRenderer MeshRenderer;
        public Vector2 Size = new Vector2(10.0f, 5.12f);
        public Vector3 Offset = Vector3.zero;
        public float GradientSize = 0.512f;
        public float GradientUV = 0.1f;

        private Mesh m_mesh;
        private Vector2 m_previousSize;
        private Vector3 m_previousOffset;
        
        protected override void Awake()
        {
            base.Awake();
            updateDisplay();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            MeshFilter = null;
            MeshRenderer = null;
            m_mesh = null;
        }

        void updateDisplay()
        {
            // The mesh is created and assigned to MeshFilter once; later calls clear and refill
            // the same instance.
            if (m_mesh == null)
            {
    			m_mesh = new Mesh();
    			MeshFilter.mesh = m_mesh;
            }

            m_mesh.Clear();

            // Vertices come in bottom/top pairs from left to right: 0-1 outer left, 2-3 inner
            // left, 4-5 inner right, 6-7 outer right. With Size.x 10 and GradientSize 0.512, the x
            // values are -5, -4.488, 4.488 and 5.
            Vector3[] vertices = new Vector3[8];
    	    vertices[0] = new Vector3(-Size.x * 0.5f, -Size.y * 0.5f);
    	    vertices[1] = new Vector3(-Size.x * 0.5f, Size.y * 0.5f);
    	    vertices[2] = new Vector3(-Size.x * 0.5f + GradientSize, -Size.y * 0.5f);
    	    vertices[3] = new Vector3(-Size.x * 0.5f + GradientSize, Size.y * 0.5f);
    	    vertices[4] = new Vector3(Size.x * 0.5f - GradientSize, -Size.y * 0.5f);
    	    vertices[5] = new Vector3(Size.x * 0.5f - GradientSize, Size.y * 0.5f);
    	    vertices[6] = new Vector3(Size.x * 0.5f, -Size.y * 0.5f);
    	    vertices[7] = new Vector3(Size.x * 0.5f, Size.y * 0.5f);

            for(int i=0; i<vertices.Length; i++)
            {
                vertices[i] += Offset;
            }

            // U follows the same pairs. With GradientUV 0.1, the columns span U 0-0.1, 0.1-0.9 and
            // 0.9-1, so each 0.512-unit edge shows a tenth of the texture.
            Vector2[] uv = new Vector2[8];
    	    uv[0] = new Vector2(0, 0);
    	    uv[1] = new Vector2(0, 1);
    	    uv[2] = new Vector2(GradientUV, 0);
    	    uv[3] = new Vector2(GradientUV, 1);
    	    uv[4] = new Vector2(1.0f-GradientUV, 0);
    	    uv[5] = new Vector2(1.0f-GradientUV, 1);
    	    uv[6] = new Vector2(1, 0);
    	    uv[7] = new Vector2(1, 1);

            // Two triangles per column, sharing the diagonal from the column's top-left to its
            // bottom-right vertex. They are wound clockwise as seen from -Z, the side Unity
            // renders by default.
            int[] tri = new int[18];
    	    // Left Columns Triangles Bottom Left of Quad
    	    tri[ 0] = 0;
    	    tri[ 1] = 1;
    	    tri[ 2] = 2;
    	    // Left Columns Triangles Top Right of Quad
    	    tri[ 3] = 2;
    	    tri[ 4] = 1;
    	    tri[ 5] = 3;
    	    // Middle Columns Triangles Bottom Left of Quad
    	    tri[ 6] = 2;
    	    tri[ 7] = 3;
    	    tri[ 8] = 4;
    	    // Middle Columns Triangles Top Right of Quad
    	    tri[ 9] = 4;
    	    tri[10] = 3;
    	    tri[11] = 5;
    	    // Right Columns Triangles Bottom Left of Quad
    	    tri[12] = 4;
    	    tri[13] = 5;
    	    tri[14] = 6;
    	    // Right Columns Triangles Top Right of Quad
    	    tri[15] = 6;
    	    tri[16] = 5;
    	    tri[17] = 7;

            // Vertices are assigned before triangles because Unity checks triangle indices against
            // the current vertex count.
            m_mesh.vertices = vertices;
            m_mesh.uv = uv;
            m_mesh.triangles = tri;
        }
    }
}
