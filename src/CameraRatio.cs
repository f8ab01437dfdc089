using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Sets the camera viewport to keep Ratio by adding black bars, centred on the screen.
	/// </summary>
	public class CameraRatio : MonoBehaviour 
	{
		public Camera Target;

		public Vector2 Ratio = new Vector2(16, 9);

		// ##### Unity
		void Awake () 
		{
			// The first fit uses the current screen; later fits come from resolution change
			// events.
			UpdateAspectRatio(Screen.width, Screen.height);
		}

		void OnEnable()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.ResolutionChange, EventDispatcher.EPriority.Condition, OnResolutionChangeEventHandler);
		}

		void OnDisable()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.ResolutionChange, EventDispatcher.EPriority.Condition, OnResolutionChangeEventHandler);
		}

		// ##### Public Methods
		public void UpdateAspectRatio(int screenWidth, int screenHeight)
		{
			// desired aspect ratio
			float targetaspect = Ratio.x / Ratio.y;

			// determine the game window's current aspect ratio
			float windowaspect = (float)screenWidth / (float)screenHeight;

			// current viewport height should be scaled by this amount
			float scaleheight = windowaspect / targetaspect;

			// if scaled height is less than current height, add letterbox
			if (scaleheight < 1.0f)
			{  
				Rect rect = Target.rect;

				rect.width = 1.0f;
				rect.height = scaleheight;
				rect.x = 0;
				// Letterbox example: a 4:3 window for 16:9 gives scaleheight 0.75, so the height
				// is 0.75 and y is 0.125, leaving equal bars above and below.
				rect.y = (1.0f - scaleheight) / 2.0f;

				Target.rect = rect;
			}
			else // add pillarbox
			{
				// Pillarbox example: a 21:9 window gives scaleheight 1.3125, so the width is about
				// 0.762 and x is about 0.119.
				float scalewidth = 1.0f / scaleheight;

				Rect rect = Target.rect;

				rect.width = scalewidth;
				rect.height = 1.0f;
				rect.x = (1.0f - scalewidth) / 2.0f;
				rect.y = 0;

				Target.rect = rect;
			}
		}

		// ##### Private Methods
		void OnResolutionChangeEventHandler(PankapuEventArgs args)
		{
			ResolutionChangeEvent evt = args.Event as ResolutionChangeEvent;
			UpdateAspectRatio(evt.Resolution.width, evt.Resolution.height);
		}
	}
}
