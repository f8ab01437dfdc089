/*
 * On entering the state, moves the lava so its top sits at Position by subtracting half its
 * height, then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu.Playmaker
{
  public class LavaSetPosition : FsmStateAction
  {
    public Transform Position;
    public Lava Target;

    public override void OnEnter ()
    {
      base.OnEnter ();

      Target.Position = Position.position + Vector3.down * Target.Size.y * 0.5f;

      this.Finish ();
    }
  }
}
