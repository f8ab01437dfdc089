/*
 * Lists the memoliths of one arc, giving each child its MemolithData. Validating on a caught
 * memolith passes it to FullscreenImage, then turns off the book controls and this component.
 * FadeOutFinished turns both back on.
 */
using UnityEngine;

namespace Pankapu
{
    public class BookMenuMemolithsPageList : BookMenuBaseItemList<MemolithData>
    {
        public MemolithArcData MemolithArc { get; set; }

        public BookMenuMemolithDisplay FullscreenImage;

        void Awake()
        {
            this.FullscreenImage.FadeOutFinished += this.OnFullscreenImageFadeOutFinishedEventHandler;
        }

        protected override void populateChild(MenuElement child, MemolithData data, int childIndex, int contentIndexX,int contentIndexY)
        {
            base.populateChild(child, data, childIndex, contentIndexX, contentIndexY);

            var memolithListItem = child as BookMenuMemolithsPageListItem;
            memolithListItem.Data = data;
            
            
        }

        protected override void Update()
        {
            base.Update();

            // Validate is ignored while JustGotFocus is set, and for memoliths that have not been
            // caught.
            if (this.HasFocus && !this.JustGotFocus && GameDataManager.Singleton.CurrentData.CaughtMemoliths.Contains(this.SelectedContent.ID) && PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                BookMenu.Singleton.ControlsEnabled = false;
                this.FullscreenImage.MemolithArc = this.MemolithArc;
                this.FullscreenImage.Memolith = this.SelectedContent;
                this.FullscreenImage.Sprite = this.SelectedContent.BookMenuVisual;
                // Disabling this component stops its Update until the fullscreen image finishes
                // fading out.
                this.enabled = false;
            }
        }

        private void OnFullscreenImageFadeOutFinishedEventHandler(System.Object sender, System.EventArgs e)
        {
            this.enabled = true;
            BookMenu.Singleton.ControlsEnabled = true;
        }
    }
}
