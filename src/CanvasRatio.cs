using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	/// <summary>
	/// Sets the UI scale factor so the canvas covers the same viewport that CameraRatio leaves
	/// inside its bars; it also runs in the editor.
	/// </summary>
	[ExecuteInEditMode]
	public class CanvasRatio : MonoBehaviour 
	{
		public CanvasScaler Scaler;

		public Vector2 BaseResolution = new Vector2(1920, 1080);

		// ##### Unity
		void Awake () 
		{
			updateRatio(Screen.width, Screen.height);
		}

		void OnEnable()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.ResolutionChange, EventDispatcher.EPriority.Condition, OnResolutionChangeEventHandler);
		}

		void OnDisable()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.ResolutionChange, EventDispatcher.EPriority.Condition, OnResolutionChangeEventHandler);
		}

		// ##### Private Methods
		void updateRatio(int screenWidth, int screenHeight)
		{
			// desired aspect ratio
			float targetaspect = BaseResolution.x / BaseResolution.y;

			// determine the game window's current aspect ratio
			float windowaspect = (float)screenWidth / (float)screenHeight;

			// current viewport height should be scaled by this amount
			float scaleheight = windowaspect / targetaspect;

			// if scaled height is less than current height, letterbox
			if (scaleheight < 1.0f)
			{  
				// Letterbox scales by width alone; e.g. 1440 wide on a 1920 base gives 0.75.
				Scaler.scaleFactor = (screenWidth / BaseResolution.x);
			}
			else // pillarbox
			{
				float scalewidth = 1.0f / scaleheight;

				// Pillarbox example: 2560x1080 gives scalewidth about 0.762 times 1.333, which is
				// 1.0, the same as scaling by height.
				Scaler.scaleFactor = scalewidth * (screenWidth / BaseResolution.x);
			}

		}

		// ##### Event Handlers
		void OnResolutionChangeEventHandler(PankapuEventArgs args)
		{
			ResolutionChangeEvent evt = args.Event as ResolutionChangeEvent;
			updateRatio(evt.Resolution.width, evt.Resolution.height);
		}
	}
}
