/*
 * Chooses the end-of-episode message on Start: the buy text when Steam is not running or the DLC
 * is not installed, otherwise the already-bought text.
 */
using UnityEngine;
using Steamworks;

namespace Pankapu
{
    public class EndEpisode01Screen : MonoBehaviour 
    {
        #region Public

        #region Unity inspector

        public LocalizationInfo     BuyKey;
        public LocalizationInfo     AlreadyBoughtKey;

        public LocalizedUIText      Text;
        
        #endregion

        #endregion

        #region Private

        #region Unity events

        private void Start()
        {
            // With Steam uninitialized, short-circuiting skips the DLC query and the buy text is
            // shown.
            if (!SteamManager.Initialized || !SteamApps.BIsDlcInstalled(new AppId_t(kDlcAppId)))
            {
                Text.Localization = BuyKey;
            }
            else
            {
                Text.Localization = AlreadyBoughtKey;
            }

            // Refresh the displayed text after swapping its localization key.
            Text.UpdateText(false);
        }

        #endregion

        #endregion

        #region Private storage
        private const uint kDlcAppId = 0u; // DLC_APP_ID
        #endregion
    }
}
