/*
 * Cutscene event that shows an in-game dialog with localized text. Reset, which Unity calls when
 * the component is added or reset in the editor, builds a level-type localization group filtered
 * to keys starting with CUTSCENE_ and indexed by the active scene's level numbers.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Dialog In Game", CutsceneItemGenre.ActorItem)]
    public class DialogInGame : CinemaActorEvent
    {
        public Pankapu.LocalizationInfo Localization = null;

        private void Reset()
        {
            Localization = new Pankapu.LocalizationInfo();

            Localization.Group = new Pankapu.LocalizationGroup();
            Localization.Group.Type = Pankapu.LocalizationGroup.EType.Level;
            Localization.FilterStartWith = "CUTSCENE_";

            int storyIndex;

            // If the scene's level indexes can't be read, both group parameters fall back to 1;
            // the story index is not used.
            if(!Pankapu.Helper.SceneHelper.GetLevelIndexesFromActiveScene(out Localization.Group.IntParam1, out Localization.Group.IntParam2, out storyIndex))
            {
                Localization.Group.IntParam1 = 1;
                Localization.Group.IntParam2 = 1;
            }
        }

        public override void Trigger(GameObject Actor)
        {
            Pankapu.InGameDialog dialog = Actor.GetComponent<Pankapu.InGameDialog>();

            if(dialog)
            {
                // The text is set before the dialog is activated.
                dialog.SetText(Localization);
                dialog.IsActive = true;
            }
        }
    }
}
