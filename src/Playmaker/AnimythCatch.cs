/*
 * Wraps the inspector-set Animyth in a new AnimythCatchAction each time an action is requested.
 */
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class AnimythCatch : AbstractPlaymakerAction
    {
		public AnimythData Animyth;

		public override IAbstractAction CreateAction()
        {
            return new AnimythCatchAction(Animyth);
        }
    }
}
