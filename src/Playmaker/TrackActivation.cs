/*
 * Playmaker state action that sets IsActive on every Track in Targets to the configured value as
 * soon as the state is entered, then finishes in that same call.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
    public class TrackActivation : FsmStateAction
    {
        public Track[] Targets;
        public bool IsActive;

        public override void Reset()
        {
            Targets = new Track[1];
            IsActive = true;
        }

        public override void OnEnter()
        {
            for (int i = 0; i < Targets.Length; i++)
            {
                Targets[i].IsActive = IsActive;
            }
            Finish();
        }
    }
}
