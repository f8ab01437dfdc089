/*
 * Actor manager for Beyblade actors, with everything inherited from ActorManager.
 */
using UnityEngine;

namespace Pankapu
{
	public class BeybladeManager : ActorManager<BeybladeManager>
	{
	}
}
