/*
 * A memolith list cell shows its thumbnail once the memolith is caught; otherwise it only takes
 * NoDataColor and no sprite is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuMemolithsPageListItem : BookMenuBaseItem<MemolithData>
    {
        protected override void fillWithData()
        {
            if (!GameDataManager.Singleton.CurrentData.CaughtMemoliths.Contains(this.Data.ID))
                this.ContentColor = this.NoDataColor;
            else
                this.ContentSprite = this.Data.BookMenuThumb;
        }

    }
}
