/*
 * PlayMaker state action that calls Stop on each target particle system when the state is entered.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Pankapu
{
public class ParticleSystemStop : FsmStateAction
{
    public ParticleSystem[] Targets;

    public override void OnEnter()
    {
        base.OnEnter();

        for (int i = 0; i < Targets.Length; i++)
        {
            Targets[i].Stop();
        }
    }
}
}
