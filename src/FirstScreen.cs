/*
 * Entry scene that loads player preferences and then switches to the splash screen scene.
 */
using System;
using UnityEngine;
using Steamworks;
using Pankapu.HUD;

namespace Pankapu
{
    public class FirstScreen : MonoBehaviour
    {
        #region Public

        #region Unity inspector

        [Header("Xbox One")]
        public TextAsset         XboxOneEventManifest;

        #endregion

        #endregion

        #region Private

        #region Unity events

        private void Start()
        {
            // Preferences load first so they are in place before the next scene starts loading.
            PlayerPreferences.Singleton.Load();
            Loading.LoadScene("SplashScreen", UnityEngine.SceneManagement.LoadSceneMode.Single, false, true);
        }

        #endregion

        #endregion
    }
}
