using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
    /// <summary>
    /// Column of tree tiles between a top and bottom sprite, with a box collider sized between
    /// ColliderTopOffset and ColliderBottomOffset.
    /// </summary>
    [RequireComponent( typeof( BoxCollider2D ) )]
    public class TreeTiler : MonoBehaviour
    {
        /// <summary>
        /// The number of tile.
        /// </summary>
        public int Tile = 1;
        /// <summary>
        /// The offset between tiles.
        /// </summary>
        public float TileOffset;

        /// <summary>
        /// Use one of the sprites of this list at random for the tiles.
        /// </summary>
        public List<Sprite> LoopSprites;

        /// <summary>
        /// The top sprite.
        /// </summary>
        public Sprite TopSprite;
        /// <summary>
        /// The bottom sprite.
        /// </summary>
        public Sprite BottomSprite;

        /// <summary>
        /// The top sprite position offset.
        /// </summary>
        public Vector2 TopOffset = Vector2.zero;
        /// <summary>
        /// The bottom sprite position offset.
        /// </summary>
        public Vector2 BottomOffset = Vector2.zero;

        /// <summary>
        /// The collider top offset position.
        /// </summary>
        public float ColliderTopOffset;
        /// <summary>
        /// The collider bottom offset position.
        /// </summary>
        public float ColliderBottomOffset;
        
        /// <summary>
        /// the top gameObject for the top sprite to use.
        /// </summary>
        [SerializeField]
        private GameObject m_top;
        /// <summary>
        /// the bottom gameObject for the bottom sprite to use.
        /// </summary>
        [SerializeField]
        private GameObject m_bottom;
        /// <summary>
        /// The boxCollider of the treeTiler.
        /// </summary>
        [SerializeField]
        private BoxCollider2D m_boxCollider;

        /// <summary>
        /// Tile instaniated.
        /// </summary>
        [SerializeField]
        private List<GameObject> m_childs = new List<GameObject>();
    }
}
