/*
 * Lets a renderer switch between the sorting layer and order it had at Awake and the configured
 * NewSortingLayer and NewSortingOrder.
 */
using UnityEngine;

namespace Pankapu
{
    public class ShymProjectileBody : MonoBehaviour
    {
        public Renderer Renderer;
        [SortingLayer]
        public int NewSortingLayer;
        public int NewSortingOrder;

        private int m_initialSortingLayer;
        private int m_initialSortingOrder;

        void Awake()
        {
            // Captured once, so restoring returns to the values present when the object woke, not
            // to any later ones.
            m_initialSortingLayer = Renderer.sortingLayerID;
            m_initialSortingOrder = Renderer.sortingOrder;
        }

        void OnDestroy()
        {
            Renderer = null;
        }

        private void initialSortingOrder()
        {
            Renderer.sortingLayerID = m_initialSortingLayer;
            Renderer.sortingOrder = m_initialSortingOrder;
        }

        private void swapSortingOrder()
        {
            Renderer.sortingLayerID = NewSortingLayer;
            Renderer.sortingOrder = NewSortingOrder;
        }
    }
}
