/*
 * PlayMaker state action that, on entering its state, builds a NebulaChangeAction from the
 * inspector-set aegis and nebula. It starts that action at once and finishes the state in the same
 * call.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class ChangeNebula : FsmStateAction
    {
        [UnityEngine.SerializeField]
        public EAegisType Aegis;
        [UnityEngine.SerializeField]
        public NebulaData Nebula;

        public override void OnEnter()
        {
            base.OnEnter();
            NebulaChangeAction action = new NebulaChangeAction(Aegis, Nebula);
            action.Start();
            Finish();
        }
    }
}
