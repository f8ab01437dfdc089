/*
 * Button whose selection lives only in its Over object's active flag; Awake deselects it,
 * PointerEnter raises MouseOver, and subclasses define Use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public abstract class MenuButton : MonoBehaviour
    {
        public Image Normal;
        public GameObject Over;

        public event EventHandler MouseOver;

        public int Index
        {
            get;
            set;
        }

        public bool IsSelected
        {
            get
            {
                // activeInHierarchy is also false under an inactive parent, so this can differ
                // from the last value set.
                return Over.activeInHierarchy;
            }
            set
            {
                Over.SetActive(value);
            }
        }

        private void Awake()
        {
            IsSelected = false;
        }

        private void Start()
        {

        }

        public void PointerEnter()
        {
            if (MouseOver != null)
            {
                MouseOver(this, new EventArgs());
            }
        }

        public abstract void Use();
    }
}
