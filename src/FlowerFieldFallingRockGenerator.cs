/*
 * Turns each enable warning from a MovingObstacleGenerator into a falling-rock warning effect. A
 * pooled FlowerFieldFallingRockWarning is taken, activated, and given the warning's elapsed time,
 * the sequence duration, and a path from the generator's position to that position plus its
 * TargetPosition. OnDestroy destroys the pool.
 */
using UnityEngine;

namespace Pankapu
{
    public class FlowerFieldFallingRockGenerator : MonoBehaviour
    {
        public MovingObstacleGenerator Generator;
        public FlowerFieldFallingRockWarning WarningPrefab;

        private MonoBehaviourPool<FlowerFieldFallingRockWarning> m_pool;

        private void Awake()
        {
            Generator.WarningBeforeEnableStart += onEnabledWarningEventHandler;
            m_pool = new MonoBehaviourPool<FlowerFieldFallingRockWarning>(WarningPrefab, 1, true);
        }

        private void OnDestroy()
        {
            Generator = null;
            WarningPrefab = null;
            if (m_pool != null)
            {
                m_pool.Destroy();
                m_pool = null;
            }
        }

        private void onEnabledWarningEventHandler(SequencerItem source, SequencerItem.EnabledEventArgs args)
        {
            FlowerFieldFallingRockWarning warning = m_pool.GetObject();
            warning.gameObject.SetActive(true);
            warning.Initialize(args.TimeElapsed, args.SequenceDuration, Generator.Position, Generator.Position + Generator.TargetPosition);
        }
    }
}
