/*
 * Controls screen that a key press leaves. When GoBackToMainScreen is set it loads the main screen
 * scene; otherwise the first press shows the hidden Controls object and the next one loads the
 * intro scene.
 */
using UnityEngine;

namespace Pankapu
{
	public class ControlsScreen : MonoBehaviour
	{
		    
		public GameObject Controls;
		public static bool GoBackToMainScreen = true;

		private void Awake()
		{
			// Hidden at start only in the non-main-screen flow, so the first key press can reveal
			// it.
			if(!GoBackToMainScreen) Controls.SetActive(false);		
		}

	    void Update()
	    {
	        if (Input.anyKeyDown)
	        {
	        	if(GoBackToMainScreen) 
	        		UnityEngine.SceneManagement.SceneManager.LoadScene("MainScreen_Kickstarter");
	        	else if(!Controls.activeSelf) 
	        		Controls.SetActive(true);
	        	else
	        		Loading.LoadScene("Ch1_00_intro_PGW", UnityEngine.SceneManagement.LoadSceneMode.Single, false, true);
	        }
	    }
	}

}
