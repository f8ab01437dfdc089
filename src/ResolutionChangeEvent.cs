/*
 * Event data for a screen resolution change: the resolution and whether it is fullscreen, as set
 * by ResolutionChangeAction.
 */
namespace Pankapu
{
    using UnityEngine;

    /// <summary>
    /// The screen resolution changes.
    /// </summary>
    public class ResolutionChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ResolutionChangeEvent()
            : base(EEventType.ResolutionChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Resolution Resolution { get; set; }
        public bool Fullscreen { get; set; }
        #endregion
    }
}
