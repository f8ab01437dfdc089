/*
 * Key-object list for the quests page. InitializeData looks up a KeyObjectData for each caught id
 * in the save, hides the description panel and passes the array to PopulateContent. Initialize and
 * Uninitalize attach and detach the selection handler, which shows the selected object's
 * description or hides the panel when nothing is selected. populateChild hands each object to its
 * list item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class BookMenuQuestsObjectsList : BookMenuBaseItemList<KeyObjectData>
    {
        public BookMenuQuestsObjectDescription Description;

        public void InitializeData()
        {
            HashSet<int> caughtKeyObjects = GameDataManager.Singleton.CurrentData.CaughtKeyObjects;
            List<KeyObjectData> datas = new List<KeyObjectData>();
            // HashSet enumeration order is unspecified, so the list order follows the set, not the
            // order in which objects were caught.
            foreach (int keyObjectId in caughtKeyObjects)
            {
                datas.Add(KeyObjectData.GetKeyObjectById(keyObjectId));
            }
            Description.gameObject.SetActive(false);

            PopulateContent(datas.ToArray());
        }

        public void Initialize()
        {
            SelectedContentChanged += OnSelectedContentChangedEventHandler;
        }

        public void Uninitalize()
        {
            SelectedContentChanged -= OnSelectedContentChangedEventHandler;
        }

        private void OnSelectedContentChangedEventHandler(object sender, EventArgs e)
        {
            if (SelectedContent)
            {
                Description.gameObject.SetActive(true);
                Description.Data = SelectedContent;
            }
            else
            {
                Description.gameObject.SetActive(false);
            }
        }

        protected override void populateChild(MenuElement child, KeyObjectData data, int childIndex, int contentIndexX, int contentIndexY)
        {
            base.populateChild(child, data, childIndex, contentIndexX, contentIndexY);
            BookMenuQuestsObjectsListItem item = child as BookMenuQuestsObjectsListItem;
            item.Data = data;
        }
    }
}
