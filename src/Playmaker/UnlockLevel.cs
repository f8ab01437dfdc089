/*
 * PlayMaker action that supplies a new, unpooled LevelUnlockAction for the chapter and level
 * numbers set on the state.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class UnlockLevel : AbstractPlaymakerAction
    {
        public int Chapter;
        public int Level;

        public override Pankapu.IAbstractAction CreateAction()
        {
            return new LevelUnlockAction { Chapter = Chapter, Level = Level };
        }
    }
}
