/*
 * Base for a menu grid cell bound to a data object. Assigning Data toggles visibility and lets a
 * subclass fill the content. ImageType picks the background piece by grid position, and the
 * content tint follows selection unless a fixed ContentColor overrides it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public abstract class BookMenuBaseItem<T> : MenuElement, IBookMenuBaseItem where T : class
    {
        public Sprite MiddleSprite;
        public Sprite SideSprite;
        public Sprite SideEndSprite;

        public Image Background;
        public Image Content;

        public Color SelectedColor = Color.white;
        /// <summary>
        /// Content tint for unselected cells while no ContentColor override is active.
        /// </summary>
        public Color UnselectedColor = new Color(0.3f, 0.3f, 0.3f, 1);

        // Hide object (background and content) when no data
        public bool HideIfNoData = true;
        public Color NoDataColor = Color.black;
        /// <summary>
        /// Read by BookMenuBaseItemList to decide whether empty neighbours still continue a row.
        /// </summary>
        public bool VisibleIfNoData
        {
            get { return !HideIfNoData; }
        }

        [SerializeField]
        [HideInInspector]
        private EBookMenuBaseItemImageType m_imageType = EBookMenuBaseItemImageType.Middle;
        /// <summary>
        /// SideRight reuses the side sprite mirrored with an x scale of -1; other enum values leave
        /// the background unchanged.
        /// </summary>
        public EBookMenuBaseItemImageType ImageType
        {
            get
            {
                return m_imageType;
            }

            set
            {
                m_imageType = value;
                switch (m_imageType)
                {
                    case EBookMenuBaseItemImageType.Middle:
                        Background.sprite = MiddleSprite;
                        Background.transform.localScale = Vector2.one;
                        break;

                    case EBookMenuBaseItemImageType.SideLeft:
                        Background.sprite = SideSprite;
                        Background.transform.localScale = Vector2.one;
                        break;

                    case EBookMenuBaseItemImageType.SideRight:
                        Background.sprite = SideSprite;
                        Background.transform.localScale = new Vector2(-1, 1);
                        break;

                    case EBookMenuBaseItemImageType.SideLeftEnd:
                        Background.sprite = SideEndSprite;
                        Background.transform.localScale = Vector2.one;
                        break;
                }
            }
        }

        /// <summary>
        /// Makes the first assignment apply even when it equals the default false.
        /// </summary>
        private bool m_visibleInitialized = false;
        private bool m_visible;
        public bool Visible
        {
            get
            {
                return m_visible;
            }

            set
            {
                if (m_visibleInitialized && m_visible == value)
                {
                    return;
                }

                m_visibleInitialized = true;
                m_visible = value;
                updateVisibleState();
            }
        }

        /// <summary>
        /// With HideIfNoData off, every visibility change sets NoDataColor, which also clears the
        /// sprite and stops selection tinting until ContentSprite is set.
        /// </summary>
        protected virtual void updateVisibleState()
        {
            if (HideIfNoData)
            {
                Background.enabled = this.Visible;
                Content.enabled = this.Visible;
            }
            else
            {
                ContentColor = NoDataColor;
            }
        }

        private T m_data;
        public T Data
        {
            get
            {
                return m_data;
            }

            // Null hides the cell without filling it; any non-null value, even the same object
            // again, makes the cell visible and calls fillWithData.
            set
            {
                m_data = value;

                if (m_data == null)
                {
                    Visible = false;
                }
                else
                {
                    Visible = true;
                    fillWithData();
                }
            }
        }

        protected abstract void fillWithData();

        /// <summary>
        /// Applies the initial selection tint.
        /// </summary>
        protected virtual void Awake()
        {
            updateSelected();
        }

        protected virtual void OnDestroy()
        {
            MiddleSprite = null;
            SideSprite = null;
            SideEndSprite = null;

            Background = null;
            Content = null;
        }

        protected override void IsSelectedChanged()
        {
            base.IsSelectedChanged();
            updateSelected();
        }

        /// <summary>
        /// Skipped while a ContentColor override is active.
        /// </summary>
        private void updateSelected()
        {
            if (!m_contentColorSetted)
                Content.color = this.IsSelected ? SelectedColor : UnselectedColor;
        }

        /// <summary>
        /// Clears any color override and restores the selection tint before assigning the sprite.
        /// </summary>
        public Sprite ContentSprite
        {
            set
            {
                m_contentColorSetted = false;
                updateSelected();
                Content.sprite = value;
            }
        }

        private bool m_contentColorSetted = false;
        /// <summary>
        /// Removes the sprite so the image shows as a plain color, and blocks selection tinting
        /// until ContentSprite is set.
        /// </summary>
        public Color ContentColor
        {
            set
            {
                m_contentColorSetted = true;
                Content.sprite = null;
                Content.color = value;
            }
        }
    }
}
