/*
 * Cutscene event that hides the actor's in-game dialog by clearing IsActive, the reverse of
 * DialogInGame; actors without an InGameDialog are skipped.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Dialog In Game Hide", CutsceneItemGenre.ActorItem)]
    public class DialogInGameHide : CinemaActorEvent
    {
        public override void Trigger(GameObject Actor)
        {
            Pankapu.InGameDialog dialog = Actor.GetComponent<Pankapu.InGameDialog>();

            if (dialog)
            {
                dialog.IsActive = false;
            }
        }
    }
}
