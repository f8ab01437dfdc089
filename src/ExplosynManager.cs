/*
 * Actor manager for Explosyn actors, with everything inherited from ActorManager.
 */
using UnityEngine;

namespace Pankapu
{
	public class ExplosynManager : ActorManager<ExplosynManager>
	{
	}
}
