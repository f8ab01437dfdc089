/*
 * Picks each list cell's background piece from its column and from whether the cell to its right
 * in Content has data, so a row of cells forms one continuous strip.
 */
using UnityEngine;

namespace Pankapu
{
    public abstract class BookMenuBaseItemList<dataTemplate> : MenuContainerScrollable<dataTemplate> where dataTemplate : class
    {
        /// <summary>
        /// Example with 4 columns: childIndex 4 is a first column, so it gets SideLeft if
        /// Content[x+1, y] exists and SideLeftEnd otherwise; childIndex 3 gets SideRight. A middle
        /// cell gets Middle when the row continues, or SideRight to close it. Shown empty cells
        /// (DisplayEmptyChild with VisibleIfNoData) always continue the row, and the x bound check
        /// avoids reading past the last column. The child must implement IBookMenuBaseItem.
        /// </summary>
        protected override void populateChild(MenuElement child, dataTemplate data, int childIndex, int contentIndexX, int contentIndexY)
        {
            IBookMenuBaseItem baseItem = child as IBookMenuBaseItem;

            if (childIndex % Childs.Cols == 0)
            {
                if (DisplayEmptyChild && baseItem.VisibleIfNoData ||
                    (contentIndexX < Content.GetLength(0) - 1 && contentIndexY < Content.GetLength(1)
                         && Content[contentIndexX + 1, contentIndexY] != null))
                {
                    baseItem.ImageType = EBookMenuBaseItemImageType.SideLeft;
                }
                else
                {
                    baseItem.ImageType = EBookMenuBaseItemImageType.SideLeftEnd;
                }
            }
            else if ((childIndex + 1) % Childs.Cols == 0)
            {
                baseItem.ImageType = EBookMenuBaseItemImageType.SideRight;
            }
            else
            {
                if (DisplayEmptyChild && baseItem.VisibleIfNoData ||
                    (contentIndexX < Content.GetLength(0) - 1 && contentIndexY < Content.GetLength(1) && Content[contentIndexX + 1, contentIndexY] != null))
                {
                    baseItem.ImageType = EBookMenuBaseItemImageType.Middle;
                }
                else
                {
                    baseItem.ImageType = EBookMenuBaseItemImageType.SideRight;
                }
            }
        }
    }
}
