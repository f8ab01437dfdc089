/*
 * Listens for a MovingObstacleGenerator's warning events and shows a pooled warning effect for
 * each one, running from the generator's position to its target.
 */
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Spawns the warnings shown before falling rocks.
	/// </summary>
	public class WindsArchipelagoFallingRockGenerator : MonoBehaviour
	{
		public MovingObstacleGenerator Generator;
        public WindsArchipelagoFallingRockWarning WarningPrefab;

		private MonoBehaviourPool<WindsArchipelagoFallingRockWarning> m_pool;

		/// <summary>
		/// Awake this instance.
		/// </summary>
		void Awake()
		{
			Generator.WarningBeforeEnableStart += onEnabledWarningEventHandler;

            m_pool = new MonoBehaviourPool<WindsArchipelagoFallingRockWarning>(WarningPrefab, 1, true);
		}

		/// <summary>
		/// Event callback called when the behaviour is destroyed.
		/// </summary>
		void OnDestroy()
		{
			// Unity's null check: if the generator is already destroyed during teardown, the
			// unsubscribe is skipped.
			if (Generator)
			{
				Generator.WarningBeforeEnableStart -= onEnabledWarningEventHandler;
			}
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
			WindsArchipelagoFallingRockWarning warning = m_pool.GetObject();
			warning.gameObject.SetActive(true);
			// TargetPosition is added to the generator position, so it is relative. The event's
			// elapsed time lets the warning start part-way through.
			warning.Initialize(args.TimeElapsed, args.SequenceDuration, Generator.Position, Generator.Position + Generator.TargetPosition);
		}

	}
}
