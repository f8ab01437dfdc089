/*
 * Falling obstacle that deactivates its GameObject as soon as its fall ends.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	public class MovingBlock : MovingObstacle
	{
		protected override void End ()
		{
			base.End ();
			
			gameObject.SetActive(false);
		}
	}
}
