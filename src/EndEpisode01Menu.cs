/*
 * End-of-episode menu that offers a store page through the Steam overlay and a way back to the
 * main screen. When Steam is not initialized or its overlay is off, Awake removes the store entry.
 * Pressing validate opens the store if the store entry is selected, or loads the main screen for
 * any other entry.
 */
using Pankapu;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pankapu
{
    public class EndEpisode01Menu : AbstractMenu
    {
        #region Public

        #region Unity inspector

        public MenuElement Store;
        public MenuElement Back;

        #endregion

        #endregion

        #region Private

        #region Unity events

        protected override void Awake()
        {
            base.Awake();

            // Hide the store entry and shrink the menu to one row holding only Back, so the
            // selection cannot land on the hidden entry.
            if (!SteamManager.Initialized || !SteamUtils.IsOverlayEnabled())
            {
                Store.gameObject.SetActive(false);
                Childs.Rows = 1;
                Childs[0] = Back;
            }
        }

        protected override void Update()
        {
            base.Update();

            if (PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                if (SelectedChild == Store)
                {
                    // Checked again at press time; if the overlay is no longer available, the
                    // press does nothing.
                    if (SteamManager.Initialized && SteamUtils.IsOverlayEnabled())
                        SteamFriends.ActivateGameOverlayToStore(new AppId_t(kStoreAppId), EOverlayToStoreFlag.k_EOverlayToStoreFlag_AddToCartAndShow);
                }
                else
                {
                    Loading.LoadScene("MainScreen", LoadSceneMode.Single, true, true);
                }
            }
        }

        #endregion

        #endregion

        #region Private storage
        private const uint kStoreAppId = 0u; // STORE_APP_ID
        #endregion
    }
}
