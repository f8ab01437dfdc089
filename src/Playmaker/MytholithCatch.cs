/*
 * PlayMaker action that supplies a pooled MytholithCatchAction filled with the mytholith set on
 * the state.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class MytholithCatch : AbstractPlaymakerAction
    {
        public MytholithData Mytholith;

        public override Pankapu.IAbstractAction CreateAction()
        {
            MytholithCatchAction action = Pankapu.ActionPool<Pankapu.MytholithCatchAction>.GetAction();
            action.Mytholith = Mytholith;

            return action;
        }
    }
}
