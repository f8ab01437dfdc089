/*
 * Page of mytholith lists grouped by type, one list per container child. InitializeData fills
 * every list and, when Parameters carry "data", selects the tab for that mytholith's type and the
 * item itself. Initialize then focuses the container and, in that case, the selected list, so
 * returning from the detail page lands on the same entry.
 */
using UnityEngine;

namespace Pankapu
{
    public class BookMenuMytholithsPage : BookMenuPage
    {
        public MenuContainer Container;

        private MytholithData m_defaultMytholith;

        public override bool CancelButtonClosesMenu
        {
            get
            {
                // Cancel closes the menu only when no child list has focus.
                return !this.Container.FocusedChild;
            }
        }

        void Awake()
        {
            this.Container.DisableCancelButtonCount++;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.Container = null;
            this.m_defaultMytholith = null;
        }
        public override void InitializeData()
        {
            for (int i = 0; i < this.Container.Childs.Length; ++i)
                (this.Container.Childs[i] as BookMenuMytholithsPageList).InitializeData();

            int childIndex = 0;
            this.m_defaultMytholith = null;

            object obj;
            if (this.Parameters != null && this.Parameters.TryGetValue("data", out obj))
            {
                this.m_defaultMytholith = obj as MytholithData;
                // Types map to child indices as Place 0, Enemy 1, Character 2 and Other 3; this
                // must match the order of Childs. Any other type leaves index 0.
                switch (this.m_defaultMytholith.Type)
                {
                    case MytholithData.EType.Place:
                        childIndex = 0;
                        break;
                    case MytholithData.EType.Character:
                        childIndex = 2;
                        break;
                    case MytholithData.EType.Enemy:
                        childIndex = 1;
                        break;
                    case MytholithData.EType.Other:
                        childIndex = 3;
                        break;
                }

            }

            this.Container.SelectedChild = this.Container.Childs[childIndex];


            if (this.m_defaultMytholith != null)
            {
                var currentList = this.Container.SelectedChild as BookMenuMytholithsPageList;

                currentList.SelectContent(this.m_defaultMytholith, true);
            }
        }

        public override void Initialize()
        {
            this.Container.HasFocus = true;
            MenuCursor.Singleton.Visible = true;

            if (this.m_defaultMytholith != null)
            {
                this.Container.FocusChild(this.Container.SelectedChild);
            }
        }
        public override void Uninitialize()
        {
            this.Container.HasFocus = false;
        }
    }
}
