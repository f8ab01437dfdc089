/*
 * Lists the save slots. FadeIn activates the container and refreshes every child from
 * GameDataManager, and UpdateItem refreshes one. HighlightSelectedSlot flags every slot except the
 * selected one as not selected.
 */
using UnityEngine;

namespace Pankapu
{
    public class MainScreenPlayMenuSlots : MenuContainer
    {
        #region Fields
        
        public Animator Animator;

        public MainScreenPlayMenu Parent { get; set; }
        
        #endregion

        #region Method(s)
        
        public void FadeIn()
        {
            gameObject.SetActive(true);

            for (int i = 0; i < Childs.Length; ++i)
                UpdateItem(i);
        }

        public void FadeOut()
        {
            Animator.SetBool("in", false);
        }
        
        #endregion

        #region Unity A-Method(s)
        
        private void Awake()
        {
            DisableCancelButtonCount++;
        }
        
        #endregion

        #region Method(s)
        
        public void UpdateItem(int index)
        {
            var item  = Childs[index] as MainScreenPlayMenuSlotsItem;
            // Child i shows save index i, so child order must match slot order, and each child
            // must be a MainScreenPlayMenuSlotsItem.
            item.Data = GameDataManager.Singleton.GetGameData(index);
        }
        
        #endregion
    
        #region Properties
        
        public bool HighlightSelectedSlot
        {
            set
            {
                for (int i = 0; i < Childs.Length; ++i)
                {
                    var item           = Childs[i] as MainScreenPlayMenuSlotsItem;
                    // With false, every slot is cleared of the flag, as HideButtons does.
                    item.NotSelected   = value ? (item != SelectedChild) : false;
                }
            }
        }

        #endregion
    
    }
}
