/*
 * One segment of the life display. It shows its fill step by setting the horizontal UV offset of a
 * RawImage to Progress. Reset fills the references from components on the same object, and
 * LifePointsDisplay sets Progress and calls UpdateDisplay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    /// <summary>
    /// A life points item.
    /// </summary>
    public class HUD_LifePointItem : MonoBehaviour
    {
        // ==============================================
        #region Fields
        // ==============================================
        public Animator Animator;
        public RawImage Image;
        // -----------------------------------------

        #endregion Fields
        // ==============================================
        #region Accessors
        // ==============================================
        public float Progress { get; set; }
        // -----------------------------------------

        #endregion Accessors
        // ==============================================
        #region MonoBehaviour functions
        // ==============================================
        private void Reset()
        {
            // Reset runs in the editor when the component is added or reset. Otherwise both
            // references must be assigned in the inspector.
            Animator = GetComponent<Animator>();
            Image = GetComponent<RawImage>();
        }

        private void OnDestroy()
        {
            Animator = null;
            Image = null;
        }
        // -----------------------------------------

        #endregion MonoBehaviour functions
        // ==============================================
        #region Functions
        // ==============================================
        public void UpdateDisplay()
        {
            // Rect is a struct, so it is copied, changed and assigned back. Only the x offset
            // changes; y, width and height are kept.
            Rect rect = Image.uvRect;
            rect.x = Progress;
            Image.uvRect = rect;
        }
	    // -----------------------------------------

        #endregion Functions
    }
}
