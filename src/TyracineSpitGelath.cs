/*
 * PlayMaker state action that, on entering its state, makes the found or assigned Tyracine
 * controller spit and later start the Sequence object.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu
{
    public class TyracineSpitGelath : FsmStateAction
    {
        public TyracineController Tyracine;
        public GameObject Sequence;

        public override void Reset()
        {
            base.Reset();

            Tyracine = UnityEngine.Object.FindObjectOfType<TyracineController>();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Tyracine.SpitGelaths(Sequence);
        }
    }
}
