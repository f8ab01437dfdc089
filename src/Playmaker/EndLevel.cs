/*
 * PlayMaker action that builds a pooled LevelEndAction from inspector settings, always with
 * EndReached as the reason. It can also override the loading camera color.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class EndLevel : AbstractPlaymakerAction
    {
        [UnityEngine.SerializeField]
        public int NextPart;
        [UnityEngine.SerializeField]
        public int EntryPoint;
        [UnityEngine.SerializeField]
        public ELevelEndType EndType;
        [UnityEngine.SerializeField]
        public bool ForceNextScene = false;
        [UnityEngine.SerializeField]
        public string ForceNextSceneName = null;
        [UnityEngine.SerializeField]
        public bool ForceNextSceneEntryPoint = false;


        [UnityEngine.SerializeField]
        public bool ChangeColor = false;
        [UnityEngine.SerializeField]
        public Color Color = Color.black;



        [UnityEngine.SerializeField]
        public EndPoint.EDespawnType DespawnType = EndPoint.EDespawnType.Undefined;
        /// <summary>
        /// Defaults to 1 here, while the action's reset value is 0.
        /// </summary>
        [UnityEngine.SerializeField]
        public int ForceNextSceneEntryPointIndex = 1;

        public override Pankapu.IAbstractAction CreateAction()
        {
            LevelEndAction action = Pankapu.ActionPool<Pankapu.LevelEndAction>.GetAction();
            action.EndReason = ELevelEndReason.EndReached;
            action.DespawnType = DespawnType;
            action.NextPart = NextPart;
            action.EntryPoint = EntryPoint;
            action.EndType = EndType;
            action.ForceNextScene = ForceNextScene;
            action.ForceNextSceneName = ForceNextSceneName;
            action.ForceNextSceneEntryPoint = ForceNextSceneEntryPoint;
            action.ForceNextSceneEntryPointIndex = ForceNextSceneEntryPointIndex;

            // The camera color is written when the action is created, before it starts, through
            // static state on Loading.
            if (ChangeColor)
            {
                Loading.OverrideCameraColor = true;
                Loading.CameraColor = Color;
            }

            return action;
        }
    }
}
