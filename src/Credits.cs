/*
 * Shows the credits until any key is pressed, then loads the scene named by NextScene and resets
 * that name to its default.
 */
using Pankapu;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pankapu
{
    public class Credits : MonoBehaviour
    {
        #region Public

        #region Static storage
        /// <summary>
        /// Static, so another scene can choose where the credits lead before they load; the value
        /// is read once, on leaving.
        /// </summary>
        public static string NextScene = "C04_L11_P01";
        #endregion

        #region Unity inspector

        public GameObject       MusicPlayer;
        public Animator         Animator;

        #endregion

        #endregion

        #region Private

        #region Unity events

        private void Awake()
        {
            PlayerPreferences.Singleton.Load();
        }
        
        void Update()
        {
            if (Input.anyKeyDown)
                nextScene();
        }

        #endregion

        #region Private methods

        private void nextScene()
        {
            Loading.LoadScene(NextScene, LoadSceneMode.Single, true, true);
            // Reset so a later credits visit falls back to the default scene unless the value is
            // set again.
            NextScene = "C04_L11_P01";
        }

        #endregion

        #endregion
    }
}
