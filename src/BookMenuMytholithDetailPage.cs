/*
 * Detail page for a single mytholith. OnEnable shows the MytholithData passed in
 * Parameters["data"]. While the page is initialized, left and right step to the previous or next
 * caught mytholith of the same type. Cancel returns to the Mytholiths page with the current
 * mytholith as "data", so that page can reselect it. Input is read only between Initialize and
 * Uninitialize.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuMytholithDetailPage : BookMenuPage
    {
        public override bool CancelButtonClosesMenu
        {
            get
            {
                return false;
            }
        }

        public Image Display;
        public Text Name;
        public Text Description;

        private MytholithData m_data;

        private bool m_waitForRelease ;
        private bool m_initialized;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Display = null;
            this.Name = null;
            this.Description = null;
            this.m_data = null;
        }
        void OnEnable()
        {
            // For Japanese, best fit is turned off and the description uses a fixed size of 20.
            if(PlayerPreferences.Singleton.Language == ELanguage.jp)
            {
                this.Description.resizeTextForBestFit = false;
                this.Description.fontSize = 20;
            }
            if (this.Parameters != null)
                this.displayMytholith(this.Parameters["data"] as MytholithData);
        }



        public override void InitializeData()
        {
        }
        public override void Initialize()
        {
            this.m_initialized = true;
            this.m_waitForRelease = false;
        }
        public override void Uninitialize()
        {
            this.m_initialized = false;
        }


        void Update()
        {
            if (this.m_initialized)
            {
                if (PlayerPreferences.InterfaceInput.Cancel.WasPressed)
                {
                    var parameters = new Dictionary<string, object>();
                    parameters["data"] = this.m_data;
                    (this.RootMenu as BookMenu).GoToPage(BookMenuPage.EIdentifier.Mytholiths, BookMenu.ETransition.TurnToRight, parameters);
                }
                else if (!this.m_waitForRelease)
                {
                    // m_waitForRelease allows one switch per push: the stick must return inside
                    // ±0.5 before the next move counts.
                    if (PlayerPreferences.InterfaceInput.Move.Value.x < -.5f)
                    {
                        this.m_waitForRelease = true;
                        this.switchMytholith(-1);
                    }
                    else if (PlayerPreferences.InterfaceInput.Move.Value.x > .5f)
                    {
                        this.m_waitForRelease = true;
                        this.switchMytholith(1);
                    }


                }
                else if (Mathf.Abs(PlayerPreferences.InterfaceInput.Move.Value.x) < .5f)
                {
                    this.m_waitForRelease = false;
                }
            }
        }

        private void switchMytholith(int direction)
        {
            // The search steps in the given direction and wraps at both ends until it reaches a
            // caught mytholith: with 5 entries, moving -1 from index 0 goes to index 4.
            var list = MytholithOrderData.GetByType(this.m_data.Type);
            var index = list.Order.IndexOf(this.m_data);

            int i = 0;
            do
            {
                index += direction;
                if (index < 0)
                {
                    index = list.Order.Count - 1;
                }
                if (index >= list.Order.Count)
                {
                    index = 0;
                }
                if (GameDataManager.Singleton.CurrentData.CaughtMytholiths.Contains(list.Order[index].ID))
                {
                    break;
                }

            } while (i++ < list.Order.Count);


            this.displayMytholith(list.Order[index]);

            
        }

        private void displayMytholith(MytholithData data)
        {
            this.m_data = data;
            this.Display.sprite = this.m_data.BookMenuVisual;
            this.Name.text = this.m_data.LocalizedName;
            this.Description.text = this.m_data.LocalizedDescription;
        }
    }

}
