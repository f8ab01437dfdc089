/*
 * Menu element type for chapter entries that adds nothing to MenuElement.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuMemolithsPageChapterItem : MenuElement
    {
    }
}
