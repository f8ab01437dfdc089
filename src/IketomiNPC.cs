/*
 * Declares an actor with the IketomiNPC ID that is typed as a player, is never dead and needs no
 * initialization.
 */
using UnityEngine;

namespace Pankapu
{
	public class IketomiNPC : Actor {

		//----------
		override public EActorID  ActorID  { get { return EActorID.IketomiNPC;  } }

		override public EActorType ActorType { get { return EActorType.Player; } }
		//----------

		public override bool IsDead
		{
			get
			{
				return false;
			}
		}

		//INIT_BEGIN
		//----------
		override protected void Initialize()
		{
		}
		//----------
		//INIT_END
		//--------
	}
}
