/*
 * Builds a lava pool whose footprint is Size: a twelve-vertex border frame and a wave strip mesh
 * with three vertices per column. It also sizes the collider, bubble emitter, crystal path, body
 * renderer and shader parameters to match. UpdateSize rebuilds all of these only when Size differs
 * from the last generated size. Awake caches the two renderer transforms before calling it,
 * because UpdateSize writes through them. Run animates what UpdateSize built, so it relies on the
 * meshes, vertex buffer and column count already existing: it advances wave phases and the border
 * colour, rewrites wave heights while visible, and scrolls both textures.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Pankapu
{
  /// <summary>
  /// With ExecuteInEditMode, Awake also runs in the editor, so the meshes and sizes are built while
  /// editing, not only in play.
  /// </summary>
  [ExecuteInEditMode]
  public class Lava : GameElement
  {
    public Transform ScalableTransform;
    [Header("Waves")]
    public float PointsByUnit = 2;
    public Vector2 WaveOffsetSpeed = new Vector2 (0.025f, -0.1f);
    public Vector2 WaveTextureSize = new Vector2 (20, 20);
    public float WaveMeshHeight = 2.0f;
    public float WaveDepth = 1.0f;
    public Wave[] Waves;

    public MeshFilter WaveFilter;
    public MeshRenderer WaveRenderer;
    public RendererVisibility WaveRendererVisibility;

    public MeshRenderer BodyRenderer;
    [Header("Body")]
    public Vector2 BodyOffsetSpeed = new Vector2 (0.025f, -0.1f);
    public Vector2 BodyTextureSize = new Vector2 (10, 10);
    public float BodyGradientSize = 1.0f;
    public float BodyBorderColorSize = 0.1f;
    public float BodyDistortionIntensity = 0.4f;
    public float BodyDistortionSize = 1.0f;

    [Header("Border")]
    public MeshFilter BorderFilter;
    public float BorderOffset;
    public float BorderPerspective = 45.0f;
    public float BorderSize = 0.3f;
    public float BorderEndSize = 0.6f;
    public float BorderEndOffset = 0.25f;
    public Vector2 BorderFerrOffset = new Vector2 (0.3f, 0.3f);
    public Color BorderColor = Color.white;
    public Color BorderColor2 = Color.white;
    public float BorderColorSpeed = 1.0f;

    [Header("Bubbles")]
    public ParticleSystem Bubbles;
    public float BubblesPositionOffset;
    public float BubblesRate = 0.5f;
    public float BubblesSizeOffset = -1.0f;

    [Header("Crystals")]
    public Ferr2D_Path Crystals;
    public float CrystalTopOffset;
    public float CrystalBottomOffset;
    public float CrystalHorizontalOffset;

    [Header("Obstacle")]
    public BoxCollider2D Obstacle;
    public Transform ObstacleTransform;

    private int m_poinsCount;
    private float m_pointsOffset = 0;

    private Transform m_waveRendererTransform;
    private Transform m_bodyRendererTransform;

    private Mesh m_waveMesh;
    private Vector2 m_waveTextureOffset;
    private Vector2 m_bodyTextureOffset;

    public Vector2 Size = Vector2.one;
    private Vector2 m_generatedSize = Vector2.zero;

    private Mesh m_borderMesh;
    /// <summary>
    /// Reused on every Run so border colours are rewritten without a new array; its 12 entries
    /// match the border mesh's 12 vertices.
    /// </summary>
    private Color[] m_borderMeshColors = new Color[12];
    private Color m_appliedBorderColor;
    private float m_borderColorTimer = 0;

    /// <summary>
    /// Wave vertex buffer shared by generateWave, which lays it out, and Run, which moves the
    /// heights; three entries per column in the order top, surface, bottom.
    /// </summary>
    private Vector3[] m_meshMertices;

    protected override void Awake ()
    {
      m_waveRendererTransform = WaveRenderer.GetComponent<Transform> ();
      m_bodyRendererTransform = BodyRenderer.GetComponent<Transform> ();

      base.Awake ();

      UpdateSize ();
    }

    protected override void OnDestroy ()
    {
      base.OnDestroy ();

      ScalableTransform = null;
      Waves = null;
      WaveFilter = null;
      WaveRenderer = null;
      WaveRendererVisibility = null;
      BodyRenderer = null;
      BorderFilter = null;
      Bubbles = null;
      Crystals = null;
      Obstacle = null;
      ObstacleTransform = null;
      m_waveRendererTransform = null;
      m_bodyRendererTransform = null;
      m_waveMesh = null;
      m_borderMesh = null;
      m_meshMertices = null;
      m_borderMeshColors = null;
    }

    /// <summary>
    /// Builds a frame of three quad strips in Size units: left end cap and side, bottom, and right
    /// side and end cap. Each strip is BorderSize thick along the BorderPerspective direction. On
    /// both sides the inner edge is raised and pulled inward, so the lean mirrors on the right.
    /// </summary>
    private void generateBorder ()
    {
      if (m_borderMesh == null)
      {
        m_borderMesh = new Mesh ();
        BorderFilter.mesh = m_borderMesh;
      }

      // Five quads: 0-1-2-3 left cap, 3-2-5-4 left side, 4-5-6-7 bottom, 7-6-9-8 right side,
      // 8-9-10-11 right cap.
      var triangles = new int[30] { 0, 1, 2, 0, 2, 3, 3, 2, 5, 5, 4, 3, 4, 5, 7, 5, 6, 7, 7, 6, 9, 9, 8, 7, 8, 9, 10, 10, 11, 8 };

      var alpha = BorderPerspective * Mathf.Deg2Rad;
      // The border leans along the perspective angle; the 45 default gives about (0.71, 0.71).
      var factor = new Vector2 (Mathf.Cos (alpha), Mathf.Sin (alpha));

      var vertices = new Vector3[12];
      var ld = new Vector2 (factor.x * BorderSize * 0.5f, factor.y * BorderSize * 0.5f);
      var hSize = Size * 0.5f;
      var oo = new Vector2 (factor.x * BorderOffset, factor.y * BorderOffset);
      // Example: Size (4, 2), BorderSize 0.3 at 45 degrees gives ld about (0.106, 0.106). With
      // BorderOffset 0 and BorderEndOffset 0.25, vertex 0 lands at (-2.106, 1.144). The caps rise
      // BorderEndOffset above the top and reach BorderEndSize down.
      vertices[0] = new Vector3 (-hSize.x - ld.x + oo.x, hSize.y - ld.y + oo.y + BorderEndOffset);
      vertices[1] = new Vector3 (-hSize.x + ld.x + oo.x, hSize.y + ld.y + oo.y + BorderEndOffset);
      vertices[2] = new Vector3 (-hSize.x + ld.x + oo.x, hSize.y + ld.y + oo.y + BorderEndOffset - BorderEndSize);
      vertices[3] = new Vector3 (-hSize.x - ld.x + oo.x, hSize.y - ld.y + oo.y + BorderEndOffset - BorderEndSize);
      vertices[4] = new Vector3 (-hSize.x - ld.x + oo.x, -hSize.y - ld.y + oo.y);
      vertices[5] = new Vector3 (-hSize.x + ld.x + oo.x, -hSize.y + ld.y + oo.y);
      vertices[6] = new Vector3 (hSize.x - ld.x - oo.x, -hSize.y + ld.y + oo.y);
      vertices[7] = new Vector3 (hSize.x + ld.x - oo.x, -hSize.y - ld.y + oo.y);
      vertices[8] = new Vector3 (hSize.x + ld.x - oo.x, hSize.y - ld.y + oo.y + BorderEndOffset - BorderEndSize);
      vertices[9] = new Vector3 (hSize.x - ld.x - oo.x, hSize.y + ld.y + oo.y + BorderEndOffset - BorderEndSize);
      vertices[10] = new Vector3 (hSize.x - ld.x - oo.x, hSize.y + ld.y + oo.y + BorderEndOffset);
      vertices[11] = new Vector3 (hSize.x + ld.x - oo.x, hSize.y - ld.y + oo.y + BorderEndOffset);

      m_borderMesh.vertices = vertices;
      m_borderMesh.triangles = triangles;
      // The end caps use the outer quarters of the texture width, and the sides and bottom use the
      // middle half.
      m_borderMesh.uv = new Vector2[]
      {
        new Vector2 (0.0f, 0.0f),
        new Vector2 (0.0f, 1.0f),
        new Vector2 (0.25f, 1.0f),
        new Vector2 (0.25f, 0.0f),
        new Vector2 (0.75f, 0.0f),
        new Vector2 (0.75f, 1.0f),
        new Vector2 (0.25f, 1.0f),
        new Vector2 (0.25f, 0.0f),
        new Vector2 (0.75f, 0.0f),
        new Vector2 (0.75f, 1.0f),
        new Vector2 (1.0f, 1.0f),
        new Vector2 (1.0f, 0.0f),
      };
      m_borderMesh.colors = new Color[] { 
        BorderColor,
        BorderColor,
        BorderColor,
        BorderColor,
        BorderColor,
        BorderColor,
        BorderColor,
        BorderColor,
        BorderColor,
        BorderColor,
        BorderColor,
        BorderColor
      };
    }

    /// <summary>
    /// Lays out the wave strip in a unit square centred on the origin, x and y from -0.5 to 0.5.
    /// UpdateSize then scales its renderer transform to Size.x by WaveMeshHeight.
    /// </summary>
    private void generateWave ()
    {
      bool instantiate = m_waveMesh == null;
      if (instantiate)
      {
        m_waveMesh = new Mesh ();
        WaveFilter.mesh = m_waveMesh;
      }

      // One column per 1/PointsByUnit world units plus a closing one: Size.x 4 and PointsByUnit 2
      // give 9 columns, 0.125 apart in local x.
      m_poinsCount = Mathf.RoundToInt (Size.x * PointsByUnit) + 1;
      m_pointsOffset = 1 / ((float)m_poinsCount - 1);

      // Cleared first because the old triangles can index past a shorter new vertex array, which
      // Unity rejects on assignment.
      m_waveMesh.Clear ();

      var uv = new Vector2[m_poinsCount * 3];

      if (m_meshMertices == null)
      {
        m_meshMertices = new Vector3[m_poinsCount * 3];
      }
      else if (m_meshMertices.Length != m_poinsCount * 3)
      {
        System.Array.Resize (ref m_meshMertices, m_poinsCount * 3);
      }

      int index = 0;
      for (int i = 0; i < m_poinsCount; i++)
      {
        var localX = -0.5f + i * m_pointsOffset;

        var uvX = i * m_pointsOffset;

        var alpha = BorderPerspective * Mathf.Deg2Rad;
        var factor = new Vector2 (Mathf.Cos (alpha), Mathf.Sin (alpha));

        // The lean runs from +cos on the left column to -cos on the right, so the back edge tilts
        // inward at both ends like the border.
        factor.x = Mathf.Lerp (factor.x, -factor.x, i / (float)(m_poinsCount - 1));

        // Top vertex: the surface point pushed back by WaveDepth world units, divided by Size.x
        // and WaveMeshHeight because the mesh is scaled by those amounts.
        m_meshMertices[index] = new Vector3 (localX + factor.x * WaveDepth / Size.x, 0.5f + factor.y * WaveDepth / WaveMeshHeight);
        uv[index++] = new Vector2 (uvX, 1.0f);

        m_meshMertices[index] = new Vector3 (localX, 0.5f);
        uv[index++] = new Vector2 (uvX, 0.7f);

        m_meshMertices[index] = new Vector3 (localX, -0.5f);
        uv[index++] = new Vector2 (uvX, 0f);
      }

      int trianglesCount = (m_poinsCount - 1);
      var triangles = new int[trianglesCount * 12];
      int tIdx = 0;
      for (int i = 0; i < trianglesCount; i++)
      {
        // Each segment joins column i to the next column, three vertices later, with two quads:
        // top-to-surface (idx, idx+3, idx+4, idx+1) and surface-to-bottom (idx+1, idx+4, idx+5,
        // idx+2).
        int idx = i * 3;

        triangles[tIdx++] = idx;
        triangles[tIdx++] = idx + 3;
        triangles[tIdx++] = idx + 4;
        triangles[tIdx++] = idx;
        triangles[tIdx++] = idx + 4;
        triangles[tIdx++] = idx + 1;
        triangles[tIdx++] = idx + 1;
        triangles[tIdx++] = idx + 4;
        triangles[tIdx++] = idx + 5;
        triangles[tIdx++] = idx + 1;
        triangles[tIdx++] = idx + 5;
        triangles[tIdx++] = idx + 2;
      }

      m_waveMesh.vertices = m_meshMertices;
      m_waveMesh.uv = uv;
      m_waveMesh.triangles = triangles;
    }

    public void UpdateSize ()
    {
      // Makes repeated calls cheap; because m_generatedSize starts at zero, the first call builds
      // unless Size is zero.
      if (m_generatedSize == Size)
      {
        return;
      }

      m_generatedSize = Size;

      generateBorder ();
      generateWave ();

      ScalableTransform.localScale = new Vector3 (Size.x, Size.y, 1);

      // Reads the strip's localScale.y before the next line resets it. When that scale already
      // equals WaveMeshHeight, the strip's top edge sits at Size.y/2.
      m_waveRendererTransform.localPosition = new Vector3 (m_waveRendererTransform.localPosition.x, Size.y * 0.5f - m_waveRendererTransform.localScale.y * 0.5f);
      m_waveRendererTransform.localScale = new Vector3 (Size.x, WaveMeshHeight);

      ObstacleTransform.localPosition = Vector3.zero;
      ObstacleTransform.localScale = Vector3.one;
      // The collider is 0.02 shorter and shifted down 0.01, so its bottom stays at -Size.y/2 and
      // its top sits 0.02 below the pool top.
      Obstacle.offset = new Vector2 (0, -0.01f);
      Obstacle.size = new Vector2 (Size.x, Size.y - 0.02f);

      Bubbles.transform.localPosition = new Vector3 (0, BubblesPositionOffset + Size.y * 0.5f);

      // Particle modules are handles, so writing to this local changes the system; the box width
      // is Size.x plus BubblesSizeOffset.
      var modShape = Bubbles.shape;
      modShape.box = new Vector3 (Size.x + BubblesSizeOffset, modShape.box.y, modShape.box.z);

      var modEmission = Bubbles.emission;
      modEmission.rateOverTime = new ParticleSystem.MinMaxCurve (0.5f * Size.x);

      if (Crystals)
      {
        Crystals.gameObject.SetActive (true);
        Crystals.pathVerts[0] = new Vector2 (-Size.x * 0.5f + CrystalHorizontalOffset, Size.y * 0.5f + CrystalTopOffset);
        Crystals.pathVerts[1] = new Vector2 (-Size.x * 0.5f + CrystalHorizontalOffset, -Size.y * 0.5f + CrystalBottomOffset);
        Crystals.pathVerts[2] = new Vector2 (Size.x * 0.5f - CrystalHorizontalOffset, -Size.y * 0.5f + CrystalBottomOffset);
        Crystals.pathVerts[3] = new Vector2 (Size.x * 0.5f - CrystalHorizontalOffset, Size.y * 0.5f + CrystalTopOffset);
        Crystals.UpdateDependants (true);
      }

      // Body position and scale are fractions of Size.y, and its top ends at 0.5 -
      // WaveMeshHeight/(2*Size.y). For Size.y 4 and WaveMeshHeight 2, that gives scale 0.75,
      // position -0.125 and a top at 0.25, half the wave height below the pool top.
      m_bodyRendererTransform.localPosition = new Vector3 (0, -WaveMeshHeight * 0.25f / Size.y);
      m_bodyRendererTransform.localScale = new Vector3 (1, (Size.y - WaveMeshHeight * 0.5f) / Size.y);

      WaveRenderer.material.SetTextureScale ("_MainTex", new Vector2 (Size.x / WaveTextureSize.x, 1f));
      WaveRenderer.material.SetFloat ("_BorderGradiantSize", BodyBorderColorSize / Size.x);

      BodyRenderer.material.SetTextureScale ("_MainTex", new Vector2 (Size.x / BodyTextureSize.x, Size.y / BodyTextureSize.y));

      // Shader positions run 0..1 over the body, so world lengths are divided by its world size.
      // Size.y 4 at scale 0.75 gives height 3, so BodyGradientSize 1 starts the gradient at 1 -
      // 1/3, about 0.67.
      BodyRenderer.material.SetFloat ("_GradientStartPosition", 1 - BodyGradientSize / (m_bodyRendererTransform.localScale.y * Size.y));
      BodyRenderer.material.SetVector ("_BorderGradiantSize", new Vector4 (BodyBorderColorSize / (m_bodyRendererTransform.localScale.x * Size.x), BodyBorderColorSize / (m_bodyRendererTransform.localScale.y * Size.y), 0, 0));

      BodyRenderer.material.SetFloat ("_DistortionFrequency", BodyDistortionSize / (m_bodyRendererTransform.localScale.y * Size.y));
      BodyRenderer.material.SetFloat ("_DistortionIntensity", BodyDistortionIntensity / Size.x);
    }

    public override void Run ()
    {
      base.Run ();

      // Advances pi/2 per second at speed 1. Since |sin| repeats every pi, one BorderColor to
      // BorderColor2 and back cycle takes 2/BorderColorSpeed seconds.
      m_borderColorTimer += Time.deltaTime * BorderColorSpeed * Mathf.PI * 0.5f;
      m_appliedBorderColor = Color.Lerp (BorderColor, BorderColor2, Mathf.Abs (Mathf.Sin (m_borderColorTimer)));

      foreach (var wave in Waves)
      {
        // Phases advance even off screen, so the waves resume in step when visible; Speed is in
        // cycles per second.
        wave.PhaseOffset += Time.deltaTime * wave.Speed * 2f * Mathf.PI;
      }

      if (WaveRendererVisibility.IsVisibleByMainCamera)
      {
        int index = 0;

        var alpha = BorderPerspective * Mathf.Deg2Rad;
        var factor = new Vector2 (Mathf.Cos (alpha), Mathf.Sin (alpha));

        for (int i = 0; i < m_poinsCount; i++)
        {
          // Run never moves the surface vertex in x, so it keeps generateWave's column position
          // and is the source for both the wave sample and the top vertex.
          var localX = m_meshMertices[index + 1].x;
          float h = OverlapSines (localX);

          // The same per-column depth shift as in generateWave, from +x on the left edge to -x
          // on the right.
          var shiftX = Mathf.Lerp (factor.x, -factor.x, i / (float)(m_poinsCount - 1));
          var midVert = m_meshMertices[index];
          midVert.x = localX + shiftX * WaveDepth / Size.x;
          midVert.y = h + factor.y * WaveDepth / WaveMeshHeight;
          m_meshMertices[index++] = midVert;

          // The surface vertex takes the wave height; the bottom vertex stays at -0.5 and is
          // skipped.
          m_meshMertices[index++].y = h;
          index++;
        }

        m_waveMesh.vertices = m_meshMertices;
      }

      m_waveTextureOffset.x += WaveOffsetSpeed.x * Time.deltaTime;
      m_waveTextureOffset.y += WaveOffsetSpeed.y * Time.deltaTime;

      m_bodyTextureOffset.x += BodyOffsetSpeed.x * Time.deltaTime;
      m_bodyTextureOffset.y += BodyOffsetSpeed.y * Time.deltaTime;

      m_borderMeshColors[0] = m_appliedBorderColor;
      m_borderMeshColors[1] = m_appliedBorderColor;
      m_borderMeshColors[2] = m_appliedBorderColor;
      m_borderMeshColors[3] = m_appliedBorderColor;
      m_borderMeshColors[4] = m_appliedBorderColor;
      m_borderMeshColors[5] = m_appliedBorderColor;
      m_borderMeshColors[6] = m_appliedBorderColor;
      m_borderMeshColors[7] = m_appliedBorderColor;
      m_borderMeshColors[8] = m_appliedBorderColor;
      m_borderMeshColors[9] = m_appliedBorderColor;
      m_borderMeshColors[10] = m_appliedBorderColor;
      m_borderMeshColors[11] = m_appliedBorderColor;

      m_borderMesh.colors = m_borderMeshColors;

      WaveRenderer.material.SetTextureOffset ("_MainTex", m_waveTextureOffset);
      WaveRenderer.material.SetColor ("_BorderColor", m_appliedBorderColor);

      BodyRenderer.material.SetTextureOffset ("_MainTex", m_bodyTextureOffset);
      BodyRenderer.material.SetColor ("_BorderColor", m_appliedBorderColor);
    }

    /// <summary>
    /// Samples every wave at a local x in -0.5..0.5 and keeps the highest. The term
    /// (x+0.5)*Size.x/Width is the distance from the left edge in wave cycles. Each wave spans 0.5
    /// - Amplitude to 0.5, so Amplitude 0.25 gives 0.25..0.5, a trough 0.5 world units down at
    /// WaveMeshHeight 2. An empty Waves array returns negative infinity.
    /// </summary>
    protected float OverlapSines (float relativePosition)
    {
      float maxHeight = float.NegativeInfinity;

      foreach (Wave wave in Waves)
      {
        float rad = (relativePosition + 0.5f) * Size.x / (wave.Width);
        maxHeight = Mathf.Max (maxHeight, 0.5f - wave.Amplitude * 0.5f + wave.Amplitude * 0.5f * Mathf.Sin (rad * Mathf.PI * 2 + wave.PhaseOffset));
      }

      return maxHeight;
    }

    [System.Serializable]
    public class Wave
    {
      public float Amplitude = 0.25f;
      public float Speed = 1f;
      public float Width = 2f;

      /// <summary>
      /// Runtime phase in radians, advanced by Run; Unity does not serialize auto-properties, so it
      /// starts at 0.
      /// </summary>
      public float PhaseOffset
      {
        get;
        set;
      }
    }
  }
}
