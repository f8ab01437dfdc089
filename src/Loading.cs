/*
 * Scene transitions through an intermediate loading scene. The static LoadScene records the
 * request and opens the loading scene, either replacing the current scene or added beside it. That
 * scene's component first frees unused assets in single mode, then loads the target asynchronously
 * while filling a bar, and activates it. In additive mode it also unloads itself. A request made
 * while one is running is held in a one-slot queue and started when the current load finishes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

namespace Pankapu
{
    public class Loading : MonoBehaviour 
    {
        #region Private static Fields
        /// <summary>
        /// True from the LoadScene call that starts a load until the Load coroutine finishes.
        /// </summary>
        private static bool s_isLoading = false;
        private static string s_levelToLoad;
        private static LoadSceneMode s_loadSceneMode;
        private static bool s_destroyGameScene;

        /// <summary>
        /// The queue holds one request; later calls during the same load overwrite the earlier
        /// queued values.
        /// </summary>
        private static bool s_loadingQueued = false;
        private static bool s_updateCameraFade;
        private static string s_levelToLoadQueue;
        private static LoadSceneMode s_loadSceneModeQueue;
        private static bool s_destroyGameSceneQueue;
        private static bool s_updateCameraFadeQueue;
        #endregion

        #region Constants
        /// <summary>
        /// Looked up by name through SceneManager, so it must match the loading scene's name.
        /// </summary>
        private const string SCENE_NAME = "Loading";

        /// <summary>
        /// Coroutines are started by string, so these must match the names of the Load and Clear
        /// methods.
        /// </summary>
        private const string LOAD_METHOD_NAME = "Load";
        private const string CLEAR_METHOD_NAME = "Clear";
        #endregion
        #region Editor Fields
        public Camera Camera;
        public LocalizationInfo Localization;
        public UnityEngine.UI.Image LoadingBar;
        public UnityEngine.UI.Text LoadingText;
        #endregion
        #region Fields
        private float m_loadingBarFullWidth;
        private bool m_loadingStarted;
        private bool m_clearDone;
        /// <summary>
        /// One-shot override: Start applies the colour to the loading camera and resets the flag.
        /// </summary>
        public static bool OverrideCameraColor = false;
        public static Color CameraColor = Color.black;
        #endregion

        #region MonoBehaviour Members
        private void Awake()
        {
            // Records the designed bar width as 100% and collapses the bar to zero before the
            // first frame.
            Vector2 size = LoadingBar.rectTransform.sizeDelta;
            m_loadingBarFullWidth = size.x;
            size.x = 0;
            LoadingBar.rectTransform.sizeDelta = size;
        }

        private void Start()
        {
            // The game scene is destroyed only when the caller asked for it; the flag is cleared
            // so it runs once.
            if (s_destroyGameScene && InSceneSingleton<GameScene>.Singleton)
            {
                Destroy(InSceneSingleton<GameScene>.Singleton.gameObject);
                s_destroyGameScene = false;
            }
            //Disable the loading camera if the game camera already exists
            if (InSceneSingleton<GameManager>.Singleton && InSceneSingleton<GameManager>.Singleton.MainCamera)
            {
                Camera.gameObject.SetActive(false);
            }

            if (OverrideCameraColor)
            {
                Camera.backgroundColor = CameraColor;
                OverrideCameraColor = false;
            }

            // The fade value is set to 0 here and back to 1 when loading finishes.
            if (s_updateCameraFade && InSceneSingleton<CameraFade>.Singleton)
            {
                InSceneSingleton<CameraFade>.Singleton.FadeValue = 0;
            }
            LoadingText.text = LocalizationManager.Singleton[Localization];
            // Update starts Load only after m_clearDone is true. Single mode waits for Clear, and
            // additive mode loads on the first Update.
            if (s_loadSceneMode == LoadSceneMode.Single)
            {
                StartCoroutine(CLEAR_METHOD_NAME);
            }
            else
            {
                m_clearDone = true;
            }
        }

        private IEnumerator Clear()
        {
            m_clearDone = false;
            //Unload all unused stuff
            yield return Resources.UnloadUnusedAssets();
            System.GC.Collect();
            m_clearDone = true;
        }
        private IEnumerator Load()
        {
            AsyncOperation loadingOperation = SceneManager.LoadSceneAsync(s_levelToLoad, s_loadSceneMode);
            loadingOperation.allowSceneActivation = false;
            // With scene activation held back, Unity stops progress at 0.9, so the loop ends
            // there. The bar peaks at 90% of its width; progress 0.45 on a 400-wide bar gives 180.
            while (loadingOperation.progress < 0.9f)
            {
                Vector2 size = LoadingBar.rectTransform.sizeDelta;
                size.x = loadingOperation.progress * m_loadingBarFullWidth;
                LoadingBar.rectTransform.sizeDelta = size;
                yield return new WaitForEndOfFrame();
            }
            // Activation completes on a later frame; the code below runs without waiting for it.
            loadingOperation.allowSceneActivation = true;
            if (s_loadSceneMode == LoadSceneMode.Additive)
            {
                // In single mode the target scene already replaces this one, so the explicit
                // unload is only needed for additive loads.
                SceneManager.UnloadSceneAsync(SCENE_NAME);
            }
            if (s_updateCameraFade && InSceneSingleton<CameraFade>.Singleton)
            {
                InSceneSingleton<CameraFade>.Singleton.FadeValue = 1;
            }
            // Cleared before handling the queue so the LoadScene call below takes the direct path
            // and does not re-queue itself.
            s_isLoading = false;
            if (s_loadingQueued)
            {
                s_loadingQueued = false;
                LoadScene(s_levelToLoadQueue, s_loadSceneModeQueue, s_destroyGameSceneQueue, s_updateCameraFadeQueue);
            }
        }


        /// <summary>
        /// Starts Load exactly once, as soon as clearing is done.
        /// </summary>
        private void Update()
        {
            if (!m_loadingStarted && m_clearDone)
            {
                StartCoroutine(LOAD_METHOD_NAME);
                m_loadingStarted = true;
            }
        }
        #endregion

        #region Public static methods	
        /// <summary>
        /// Opens the loading scene in the same mode as the target. Only the loading scene opens
        /// here; the target loads later from the Load coroutine.
        /// </summary>
        public static void LoadScene(string LevelToLoad, LoadSceneMode loadSceneMode = LoadSceneMode.Single, bool destroyGameScene = false, bool updateCameraFade = true)
        {
            if (s_isLoading)
            {
                s_loadingQueued = true;
                s_levelToLoadQueue = LevelToLoad;
                s_loadSceneModeQueue = loadSceneMode;
                s_destroyGameSceneQueue = destroyGameScene;
                s_updateCameraFadeQueue = updateCameraFade;
            }
            else
            {
                s_isLoading = true;
                s_levelToLoad = LevelToLoad;
                s_loadSceneMode = loadSceneMode;
                s_destroyGameScene = destroyGameScene;
                s_updateCameraFade = updateCameraFade;

                if (loadSceneMode == LoadSceneMode.Single)
                {
                    SceneManager.LoadScene(SCENE_NAME);
                }
				else
				{
					SceneManager.LoadScene(SCENE_NAME, LoadSceneMode.Additive);
				}
            }
        }

        #endregion

    }
}
