/*
 * Sequencer item that reports itself as not a generator and adds nothing else.
 */
using UnityEngine;

namespace Pankapu
{
	public class SpawningObstacle : SequencerItem
	{
		public override bool IsGenerator { get { return false; } }
	}
}
