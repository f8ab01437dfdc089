/*
 * Quests page of the book menu that decides on each Initialize where focus starts. It uses two
 * facts from the save: whether any key object was caught, and whether the current main quest has
 * several freely ordered objectives. When it forces focus onto a container child, it raises that
 * child's DisableCancelButtonCount and records this in m_cancelButtonDisabled, so Uninitialize can
 * lower it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuQuestsPage : BookMenuPage
    {
        public MenuContainer Container;
        public BookMenuQuestsObjectsList ObjectsList;

        #region BookMenuPage
        /// <summary>
        /// After the non-sequenced quest branch the flag is false, so cancel closes the menu only
        /// while no child is focused.
        /// </summary>
        public override bool CancelButtonClosesMenu { get { return m_cancelButtonClosesMenu || !Container.FocusedChild; } }

        private bool m_cancelButtonDisabled;
        private bool m_cancelButtonClosesMenu = true;
        #endregion

        private void Awake()
        {
            Container.DisableCancelButtonCount++;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Container = null;
            ObjectsList = null;
        }

        #region BookMenuPage
        public override void InitializeData()
        {
            ObjectsList.InitializeData();
        }

        public override void Initialize()
        {
            ObjectsList.Initialize();

            m_cancelButtonClosesMenu = true;
            // No key objects and no multi-objective free-order quest: no child is focused and
            // cancel stays enabled.
            if (GameDataManager.Singleton.CurrentData.CaughtKeyObjects.Count == 0 &&
                (!GameDataManager.Singleton.CurrentData.CurrentMainQuest ||
                GameDataManager.Singleton.CurrentData.CurrentMainQuest.SequencedObjectives ||
                GameDataManager.Singleton.CurrentData.CurrentMainQuest.Objectives.Length < 2
                ))
			{
                m_cancelButtonDisabled = false;
            }
            else if (GameDataManager.Singleton.CurrentData.CaughtKeyObjects.Count == 0)
            {
                // No key objects but a quest with two or more unsequenced objectives: focus goes
                // to child 0.
                m_cancelButtonDisabled = true;
                Container.HasFocus = true;

                Container.SelectedChild = Container.Childs[0];
                Container.SelectedChild.DisableCancelButtonCount++;
                Container.FocusChild(Container.SelectedChild);

                MenuCursor.Singleton.Visible = true;
            }
            else if (GameDataManager.Singleton.CurrentData.CurrentMainQuest)
            {
                if (GameDataManager.Singleton.CurrentData.CurrentMainQuest.SequencedObjectives ||
                GameDataManager.Singleton.CurrentData.CurrentMainQuest.Objectives.Length < 2)
                {
                    // Key objects plus a sequenced or single-objective quest: focus goes to child
                    // 1.
                    m_cancelButtonDisabled = true;
                    Container.HasFocus = true;

                    Container.SelectedChild = Container.Childs[1];
                    Container.SelectedChild.DisableCancelButtonCount++;
                    Container.FocusChild(Container.SelectedChild);

                    MenuCursor.Singleton.Visible = true;
                }
                else
                {
                    // Key objects and a quest with several free-order objectives: the container
                    // gets focus but no child is forced.
                    m_cancelButtonDisabled = false;
                    Container.HasFocus = true;
                    m_cancelButtonClosesMenu = false;
                    MenuCursor.Singleton.Visible = true;
                }
            }
            else
            {
                m_cancelButtonClosesMenu = false;
                m_cancelButtonDisabled = true;
                Container.HasFocus = true;

                // Key objects but no quest: child 1 gets focus.
                Container.SelectedChild = Container.Childs[1];
                Container.SelectedChild.DisableCancelButtonCount++;
                Container.FocusChild(Container.SelectedChild);

                MenuCursor.Singleton.Visible = true;
            }
        }

        public override void Uninitialize()
        {
            ObjectsList.Uninitalize();

            if (m_cancelButtonDisabled)
            {
                // Undoes the increment only if Initialize made one, and relies on SelectedChild
                // still being the child that was incremented.
                Container.SelectedChild.DisableCancelButtonCount--;
            }
            Container.HasFocus = false;
        }
        #endregion
    }
}
