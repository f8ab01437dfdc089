/*
 * Names of the Position and Obstacle layers, shared as constants.
 */
using UnityEngine;

namespace Pankapu.Helper
{
    public class LayerHelper
    {
        public const string POSITION_LAYER_NAME = "Position";
        public const string OBSTACLE_LAYER_NAME = "Obstacle";
    }
}
