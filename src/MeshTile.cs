using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Builds a grid of Tile.x by Tile.y quads centred on the object, each quad mapped to one cell
    /// of a sprite sheet in its chosen material.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent( typeof( MeshRenderer ), typeof( MeshFilter ) )]
    public class MeshTile : MonoBehaviour
    {
        [System.Serializable]
        public class TileInfo
        {
            public int MaterialIndex;
            public int TileIndex;
        }

        /// <summary>
        /// Tile of a sheet.
        /// We will take the texture at a certain index 
        /// </summary>
        [SerializeField]
        public Vector2[] TextureTile;

        [SerializeField]
        private Vector2 m_tile = Vector2.one;

        [SerializeField]
        private Vector2 m_cellSize = new Vector2( 5.12f, 5.12f );

        [SerializeField]
        private Color m_color = Color.white;

        // Here we associe the size of a tile to the texture index we want to use
        public TileInfo[] TilesInfo;

        /// <summary>
        /// Number of tiles.
        /// </summary>
        public Vector2 Tile
        {
            get { return m_tile; }
            set
            {
                // Tile counts are clamped to at least 1 and rounded, so 0 or 2.4 both behave as
                // whole counts, 1 and 2.
                int oldTileX = Mathf.RoundToInt( Mathf.Max( 1.0f, Tile.x ) );
                int oldTileY = Mathf.RoundToInt( Mathf.Max( 1.0f, Tile.y ) );
                int tileX = Mathf.RoundToInt( Mathf.Max( 1.0f, value.x ) );
                int tileY = Mathf.RoundToInt( Mathf.Max( 1.0f, value.y ) );

                // If the tiles number didn't change, dont do anything
                if( oldTileX == tileX && oldTileY == tileY )
                    return;

                if( TilesInfo == null )
                {
                    TilesInfo = new TileInfo[tileX * tileY];
                    for( int i = 0; i < TilesInfo.Length; ++i )
                        TilesInfo[i] = new TileInfo();
                }
                else
                {
                    // A copy is kept because resizing reorders the flat row-major layout when the
                    // row width changes.
                    TileInfo[] oldTileInfo = new TileInfo[TilesInfo.Length];
                    System.Array.Copy( TilesInfo, oldTileInfo, TilesInfo.Length );
                    System.Array.Resize( ref TilesInfo, tileX * tileY );

                    for( int i = 0; i < TilesInfo.Length; ++i )
                    {
                        int x = i % tileX;
                        int y = i / tileX;
                        // Cells that fall outside the old grid get fresh defaults; others keep
                        // their old info. Going from 2x2 to 3x2, index 4 is (1,1) and reads old
                        // index 3.
                        if( x >= oldTileX || y >= oldTileY )
                        {
                            TilesInfo[i] = new TileInfo();
                        }
                        else
                        {
                            TilesInfo[i] = oldTileInfo[x + y * oldTileX];
                        }
                    }
                }

                m_tile = new Vector2( tileX, tileY );
                GenerateMesh();
            }
        }

        /// <summary>
        /// Size of one tile.
        /// </summary>
        public Vector2 CellSize
        {
            get { return m_cellSize; }
            set
            {
                if( m_cellSize == value )
                    return;
                m_cellSize = value;
                GenerateMesh();
            }
        }

        /// <summary>
        /// Color to apply to the mesh.
        /// </summary>
        public Color Color
        {
            get { return m_color; }
            set
            {
                if( m_color == value )
                    return;
                m_color = value;
                GenerateMesh();
            }
        }

        void Awake()
        {
            GenerateMesh();
        }

        /// <summary>
        /// Generate a mesh based on setting set for the tile.
        /// </summary>
        public void GenerateMesh()
        {
            MeshRenderer renderer = GetComponent<MeshRenderer>();


            int prevTextureTileCount = 0;
            if( TextureTile == null )
            {
                // One sheet layout per material, with at least one entry even when the renderer
                // has no material.
                TextureTile = new Vector2[Mathf.Max(1, renderer.sharedMaterials.Length)];
            }
            else
            {
                prevTextureTileCount = TextureTile.Length;
                System.Array.Resize( ref TextureTile, Mathf.Max(1, renderer.sharedMaterials.Length));
            }
            // Only newly added entries are set to one cell per sheet; existing layouts are kept.
            for( int i = prevTextureTileCount; i < TextureTile.Length; ++i )
            {
                TextureTile[i] = Vector2.one;
            }

            int tileX = Mathf.RoundToInt( Mathf.Max( 1.0f, Tile.x ) );
            int tileY = Mathf.RoundToInt( Mathf.Max( 1.0f, Tile.y ) );
            if( TilesInfo == null )
            {
                TilesInfo = new TileInfo[tileX * tileY];
                for( int i = 0; i < TilesInfo.Length; ++i )
                {
                    TilesInfo[i] = new TileInfo();
                }
            }

            // Create mesh
            Mesh mesh = new Mesh();
            mesh.name = "MeshTile";
            
            // Create material
            mesh.subMeshCount = TextureTile.Length;

            // Compute the number of vertices of the mesh
            int vertexCount = tileX * tileY * 4;

            // Compute position of each vertices, texture coordinates for each vetices and build a submehs for each tile to use another texture
            Vector3[] vertexPosition = new Vector3[vertexCount];
            Vector2[] vertexTexturePosition = new Vector2[vertexCount];
            Color[] color = new Color[vertexCount];

            System.Collections.Generic.List<int>[] triangleIndex = new System.Collections.Generic.List<int>[TextureTile.Length];
            for( int i = 0; i < triangleIndex.Length; ++i )
            {
                triangleIndex[i] = new System.Collections.Generic.List<int>();
            }

            // Start position of the mesh
            Vector2 firstTile = new Vector2( -(tileX * CellSize.x) / 2.0f, -(tileY * CellSize.y) / 2.0f );
            // Current index of the vertex
            int v = 0;

            // Browse the mesh
            for( int y = 0; y < tileY; ++y )
            {
                for( int x = 0; x < tileX; ++x )
                {
                    // Compute position of vertices based on tile position and size
                    vertexPosition[v] = new Vector3( firstTile.x + CellSize.x * (x), firstTile.y + CellSize.y * y );
                    vertexPosition[v + 1] = new Vector3( firstTile.x + CellSize.x * (x + 1), firstTile.y + CellSize.y * y );
                    vertexPosition[v + 2] = new Vector3( firstTile.x + CellSize.x * (x + 1), firstTile.y + CellSize.y * (y + 1) );
                    vertexPosition[v + 3] = new Vector3( firstTile.x + CellSize.x * (x + 0), firstTile.y + CellSize.y * (y + 1) );

                    // Get the material and tile index
                    TileInfo tileInfo = TilesInfo[x + y * tileX];
                    // Material indexes past the last entry fall back to the last submesh rather
                    // than going out of range.
                    int materialIndex = Mathf.Min( tileInfo.MaterialIndex, TextureTile.Length - 1 );
                    Vector2 tileCount = TextureTile[materialIndex];
                    int tileCountX = Mathf.RoundToInt( Mathf.Max( 1.0f, tileCount.x ) );
                    int tileCountY = Mathf.RoundToInt( Mathf.Max( 1.0f, tileCount.y ) );

                    // Calculate texture coordinates
                    Vector2 textureSize = new Vector2( 1.0f / tileCountX, 1.0f / tileCountY );
                    // Cells run left to right, then upward in UV space. With a 4x2 sheet,
                    // TileIndex 5 starts at (0.25, 0.5) and spans 0.25 by 0.5.
                    Vector2 startTexture = new Vector2( ((float)(tileInfo.TileIndex % tileCountX)) * textureSize.x, ((float)(tileInfo.TileIndex / tileCountX)) * textureSize.y );
                    Vector2 endTexture = new Vector2( startTexture.x + textureSize.x, startTexture.y + textureSize.y );

                    // Assign them
                    vertexTexturePosition[v] = new Vector2( startTexture.x, startTexture.y );
                    vertexTexturePosition[v + 1] = new Vector2( endTexture.x, startTexture.y );
                    vertexTexturePosition[v + 2] = new Vector2( endTexture.x, endTexture.y );
                    vertexTexturePosition[v + 3] = new Vector2( startTexture.x, endTexture.y );

                    // Assign color
                    color[v] = Color;
                    color[v + 1] = Color;
                    color[v + 2] = Color;
                    color[v + 3] = Color;

                    // Assign triangle order
                    // We will assign the triangle order to the submehs corresponding to the texture we will be using, so each tile can have a different texture
                    if( x < tileX && y < tileY )
                    {
                        System.Collections.Generic.List<int> triangleList = triangleIndex[materialIndex];

                        // Set triangle, we use a total of 6 index 
                        triangleList.Add( v );
                        triangleList.Add( v + 3 );
                        triangleList.Add( v + 2 );
                        triangleList.Add( v );
                        triangleList.Add( v + 2 );
                        triangleList.Add( v + 1 );
                    }

                    v += 4;
                }
            }

            mesh.vertices = vertexPosition;
            mesh.uv = vertexTexturePosition;
            mesh.colors = color;
            for( int i = 0; i < triangleIndex.Length; ++i )
            {
                // Every submesh is set even when empty so submesh i lines up with material i.
                mesh.SetTriangles( triangleIndex[i], i );
            }
            // Build the normals
            mesh.RecalculateNormals();

            // Assign the mesh to the mesh filter
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            // A new Mesh is created each call and assigned, so each regeneration leaves the
            // previous one behind.
            meshFilter.mesh = mesh;
        }
    }
}
