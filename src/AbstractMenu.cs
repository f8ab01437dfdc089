/*
 * Gives a menu container automatic focus shortly after it becomes usable. Start marks the
 * component started and schedules delayedFocus 0.1 seconds later when AutoFocus is on, and
 * OnEnable schedules it again on later re-enables. Losing focus cancels a pending delayedFocus,
 * and disabling clears focus.
 */
using UnityEngine;
using InControl;

namespace Pankapu
{
    public class AbstractMenu : MenuContainer
    {
        #region Private fields
        private bool m_started = false;
        
        public bool AutoFocus = true;
        #endregion

        #region Unity And MenuContainer Method(s)
        
        protected virtual void Awake()
        {
            // Increments a counter inherited from MenuContainer; how the count is used is decided
            // there.
            DisableCancelButtonCount++;
        }
        
        protected virtual void OnEnable()
        {
            // m_started skips the first OnEnable, which Unity runs before Start, so that first
            // activation schedules delayedFocus only once, from Start.
            if (m_started && AutoFocus)
                Invoke("delayedFocus", 0.1F);
        }
        
        protected virtual void Start()
        {
            m_started = true;
            
            if (AutoFocus)
                Invoke("delayedFocus", 0.1F);
        }

        protected virtual void OnDisable()
        {
            HasFocus = false;
        }

        protected override void lostFocusImpl()
        {
            base.lostFocusImpl();
            CancelInvoke("delayedFocus");
        }

        #endregion

        #region Private Method(s)
        
        private void delayedFocus()
        {
            HasFocus = true;
        }

        #endregion
    }
}
