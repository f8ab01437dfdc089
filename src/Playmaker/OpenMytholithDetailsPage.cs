/*
 * PlayMaker action that opens the pause book directly on the mytholith details page. It stores the
 * mytholith under the "data" key in the book menu's default page parameters, starts a pause action
 * with that first page, and finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class OpenMytholithDetailsPage : FsmStateAction
    {
        [UnityEngine.SerializeField]
        public MytholithData Mytholith;

        public OpenMytholithDetailsPage()
        {

        }

        public override void OnEnter()
        {
            base.OnEnter();

            BookMenu.DefaultPageParameters.Add("data", Mytholith);

            PauseAction action = new PauseAction();
            action.PauseType = EPauseType.Pause;
            action.FirstPage = BookMenuPage.EIdentifier.MytholithsDetails;
            action.Start();

            Finish();
        }
    }
}
