/*
 * Hides the linked canvas in the editor outside play mode, shows it in builds and in play mode,
 * and forces it visible again when disabled.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class CanvasController : MonoBehaviour 
	{
		public GameObject Canvas;

		void OnEnable () 
		{
			Canvas.SetActive(!Application.isEditor || Application.isPlaying);
		}

		void OnDisable()
		{
			Canvas.SetActive(true);
		}
	}
}
