/*
 * Sets the pivot of an input field's caret child once. Each Update looks for a direct child named
 * "InputField Input Caret"; once its RectTransform is found, the next Update applies NewPivot and
 * disables the component.
 */
using UnityEngine;
using UnityEngine.UI;
 
namespace Pankapu
{
    /// <summary>
    /// Also runs in the editor, so the pivot is applied outside Play mode too.
    /// </summary>
    [ExecuteInEditMode]
    public class InputFieldCaretFix : MonoBehaviour
    {
        public Vector2 NewPivot;

        private RectTransform m_placeholder;

        void Update()
        {
            if (m_placeholder)
            {
                m_placeholder.pivot = NewPivot;
                enabled = false;
            }
            else
            {
                Transform child = gameObject.transform.FindChild("InputField Input Caret");

                if (child)
                {
                    m_placeholder = child.GetComponent<RectTransform>();
                }
            }
        }
    }
}
