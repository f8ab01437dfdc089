/*
 * A mytholith list cell shows its thumbnail once the mytholith is caught; otherwise it only takes
 * NoDataColor and no sprite is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuMytholithsPageListItem : BookMenuBaseItem<MytholithData
        >
    {
        protected override void fillWithData()
        {
            if (!GameDataManager.Singleton.CurrentData.CaughtMytholiths.Contains(this.Data.ID))
                this.ContentColor = this.NoDataColor;
            else
                this.ContentSprite = this.Data.BookMenuThumb;
        }
    }
}
