/*
 * One tab's list for a single MytholithType, filled by InitializeData in the order data's order
 * for that type. Validating on a selected, caught entry opens the details page with that entry as
 * "data", using a left page turn; uncaught entries ignore Validate.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
    public class BookMenuMytholithsPageList : BookMenuBaseItemList<MytholithData>
    {
        public BookMenu RootMenu;

        public MytholithData.EType MytholithType;

        public void InitializeData()
        {
            var order = MytholithOrderData.GetByType(this.MytholithType);

            var data = order.Order.ToArray();
            this.PopulateContent(data);
        }

        protected override void Update()
        {
            base.Update();

            // Input is ignored while JustGotFocus is set.
            if (this.HasFocus && !this.JustGotFocus && PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                if (this.SelectedContent)
                {
                    if (GameDataManager.Singleton.CurrentData.CaughtMytholiths.Contains(this.SelectedContent.ID))
                    {
                        var parameters = new Dictionary<string, object>();
                        parameters["data"] = this.SelectedContent;
                        this.RootMenu.GoToPage(BookMenuPage.EIdentifier.MytholithsDetails, BookMenu.ETransition.TurnToLeft, parameters);
                    }
                }
            }
        }

        protected override void populateChild(MenuElement child, MytholithData data, int childIndex, int contentIndexX, int contentIndexY)
        {
            // Each child is cast to BookMenuMytholithsPageListItem before its Data is set.
            base.populateChild(child, data, childIndex, contentIndexX, contentIndexY);
            (child as BookMenuMytholithsPageListItem).Data = data;

        }
    }


    
}
