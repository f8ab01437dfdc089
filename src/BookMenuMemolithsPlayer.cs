/*
 * Menu element for the memolith player; it always reports CanGetFocus as false.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuMemolithsPlayer :MenuElement
    {

        public override bool CanGetFocus
        {
            get
            {
                return false;
            }
        }
    }
}
