/*
 * Holds a Renderer reference set in the Inspector, without behaviour.
 */
using UnityEngine;

namespace Pankapu
{
    public class ShadowSortingOrder : MonoBehaviour
    {
        public Renderer Renderer;
    }
}
