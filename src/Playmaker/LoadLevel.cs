/*
 * PlayMaker action that, on entering its state, sets the book menu's default page and loads the
 * named scene in single mode. It can also force the entry point, and then it finishes.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu.Playmaker
{
	public class LoadLevel : FsmStateAction
	{
        [UnityEngine.SerializeField]
        public BookMenuPage.EIdentifier BookMenuDefaultPage;

        [UnityEngine.SerializeField]
        public string Level;

        [UnityEngine.SerializeField]
        public bool ForceEntryPoint = false;
        [UnityEngine.SerializeField]
        public int ForceEntryPointIndex = 1;

        /// <summary>
        /// Only the level name is cleared; the other fields keep their values.
        /// </summary>
        public override void Reset()
        {
            Level = string.Empty;
        }

        public override void OnEnter()
        {
            // While the Kai screen or the level selection menu is enabled, the state finishes
            // without loading anything.
            if (KaiScreen.Enabled || LevelSelectionMenu.Enabled)
            {
                this.Finish();
                return;
            }

            BookMenu.DefaultPage = BookMenuDefaultPage;
            Loading.LoadScene(Level, UnityEngine.SceneManagement.LoadSceneMode.Single, false, true);
            // Without ForceEntryPoint, GameManager.ForcedEntryPoint is left as it was.
            if (ForceEntryPoint)
            {
                GameManager.ForcedEntryPoint = ForceEntryPointIndex;
            }

            this.Finish();
        }
	}
}
