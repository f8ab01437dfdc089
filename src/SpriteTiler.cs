using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
    /// <summary>
    /// Fills a Tile.x by Tile.y grid of child sprites beside this one, the object itself being the
    /// first cell.
    /// </summary>
    [RequireComponent( typeof( SpriteRenderer ) )]
    [ExecuteInEditMode]
    public class SpriteTiler : MonoBehaviour
    {
        private Sprite[,] m_spritesBackup;

        [SerializeField]
        private Vector2 m_tile = Vector2.one;
        /// <summary>
        /// Get the Tile number.
        /// </summary>
        public Vector2 Tile
        {
            get { return m_tile; }
        }

        /// <summary>
        /// During spriteTiling, if one or multiple childs has a different sprite than the base sprite, keep those sprite, otherwise, use the LoopSprites, then the base sprite.
        /// </summary>
        public List<Sprite> LoopSprites = new List<Sprite>();

        [SerializeField]
        private Vector2 m_tileOffset = Vector2.zero;
        /// <summary>
        /// Get the offset between two tiles.
        /// </summary>
        public Vector2 TileOffset
        {
            get { return m_tileOffset; }
        }

        /// <summary>
        /// if true, try to keep the child sprite if one child has a different sprite than the base sprite.
        /// Use with caution, it doesn't save datas.
        /// </summary>
        public bool KeepExistingSprites = true;

        [SerializeField]
        private bool m_generateUpwards = true;

        /// <summary>
        /// Should the tile be generated upwards (true) or downwards (false).
        /// </summary>
        public bool GenerateUpwards
        {
            get { return m_generateUpwards; }
            set
            {
                bool prevGenerateUpwards = GenerateUpwards;
                m_generateUpwards = value;

                // Generate the tile again only if we need to.
                if( prevGenerateUpwards != GenerateUpwards )
                {
                    Refresh();
                }
            }
        }

        [SerializeField]
        private List<GameObject> m_childs = new List<GameObject>();

        /// <summary>
        /// Recreate all child objects.
        /// </summary>
        public void Refresh()
        {
            // Get the sprite renderer
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

            // Back up the child sprites, cell 0 being this object
            int width = (int)Tile.x;
            Sprite[,] backup = KeepExistingSprites && width > 0 ? new Sprite[width, (m_childs.Count + 1) / width] : null;
            bool modified = false;

            // Destroy childs
            for( int i = 0; i < m_childs.Count; ++i )
            {
                // Play mode needs deferred Destroy; in the editor DestroyImmediate is required as
                // Destroy does not run there.
                GameObject child = m_childs[i];
                SpriteRenderer oldRenderer = child != null ? child.GetComponent<SpriteRenderer>() : null;
                if( backup != null && oldRenderer != null && (i + 1) / width < backup.GetLength( 1 ) )
                {
                    backup[(i + 1) % width, (i + 1) / width] = oldRenderer.sprite;
                    modified |= oldRenderer.sprite != spriteRenderer.sprite;
                }

                // if it is in play mode, we need to use Destroy(instead of DestoryImmediate function.
                if( Application.isPlaying )
                {
                    Destroy( child );
                }
                else
                {
                    DestroyImmediate( child );
                }
            }
            m_childs.Clear();
            if( modified )
            {
                m_spritesBackup = backup;
            }

            // Throws if the renderer has no sprite.
            Vector2 spriteSize = new Vector2( spriteRenderer.sprite.bounds.size.x, spriteRenderer.sprite.bounds.size.y );

            // Loop on all the future childs
            for( int y = 1; y <= Tile.y; ++y )
            {
                for( int x = 1; x <= Tile.x; ++x )
                {
                    // Don't create the firt child since it is this object
                    if( x != 1 || y != 1 )
                    {
                        // Create the GameObject of the child
                        GameObject child = new GameObject();
                        SpriteRenderer childRenderer = child.AddComponent<SpriteRenderer>();
                        childRenderer.sortingOrder = spriteRenderer.sortingOrder;
                        childRenderer.sortingLayerID = spriteRenderer.sortingLayerID;
                        childRenderer.color = spriteRenderer.color;

                        // If KeepExistingSprites and there is at least one child that has a sprite modified, keep that sprite
                        if( KeepExistingSprites && m_spritesBackup != null && x <= m_spritesBackup.GetLength( 0 ) && y <= m_spritesBackup.GetLength( 1 ) )
                        {
                            childRenderer.sprite = m_spritesBackup[x - 1, y - 1];
                        }
                        // Otherwise, if there is any LoopSprites
                        else if( LoopSprites.Count > 0 )
                        {
                            // The upper bound of the int overload of Random.Range is exclusive, so
                            // every list entry can be picked.
                            childRenderer.sprite = LoopSprites[Random.Range( 0, LoopSprites.Count )];
                        }
                        // else use the same as the base sprite
                        else
                        {
                            childRenderer.sprite = spriteRenderer.sprite;
                        }

                        child.transform.parent = transform;
                        // Steps by sprite size plus offset; rows go down instead of up when
                        // GenerateUpwards is false.
                        child.transform.localPosition = new Vector3( (spriteSize.x + TileOffset.x) * (x - 1), (spriteSize.y + TileOffset.y) * (y - 1) * (GenerateUpwards ? 1.0f : -1.0f), 0.0f );

                        m_childs.Add( child );
                    }
                }
            }

            m_spritesBackup = null;
        }
    }
}
