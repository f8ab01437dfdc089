/*
 * PlayMaker action that supplies a new, unpooled KeyObjectCatchAction for the key object set on
 * the state.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class KeyObjectCatch : AbstractPlaymakerAction
    {
        public KeyObjectData KeyObject;

        public override Pankapu.IAbstractAction CreateAction()
        {
            return new KeyObjectCatchAction(KeyObject);
        }
    }
}
