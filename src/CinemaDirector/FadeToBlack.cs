/*
 * Drives a full-screen GUITexture overlay that fades from clear to black over the action's
 * duration. Awake makes sure the overlay exists, Trigger shows it at the start color, and
 * UpdateTime or SetTime set its color from the elapsed time. Ending, stopping or reversing past
 * the start hides it, while reversing into the end shows it fully black. Each method looks the
 * component up again and does nothing if it is missing.
 */
using UnityEngine;

namespace CinemaDirector
{	
	[CutsceneItem("Transitions", "Fade to Black", CutsceneItemGenre.GlobalItem)]
	public class FadeToBlack : CinemaGlobalAction
	{
		private Color From = Color.clear;
		private Color To = Color.black;
		
		void Awake()
		{	
			// Builds the overlay only when none exists: a 1x1 texture stretched across the screen
			// through pixelInset, kept hidden and clear until Trigger.
			GUITexture guiComp = (GUITexture)gameObject.GetComponent(typeof(GUITexture));
			
			if (guiComp == null)
			{
				guiComp = (GUITexture)gameObject.AddComponent(typeof(GUITexture));
				gameObject.transform.position = Vector3.zero;
				gameObject.transform.localScale = new Vector3(100, 100, 100);
				guiComp.texture = new Texture2D(1, 1);
				guiComp.enabled = false;
				guiComp.pixelInset = new Rect(0f, 0f, Screen.width, Screen.height);
				guiComp.color = Color.clear;
			}
		}
		
		public override void Trigger()
		{
			GUITexture guiComp = (GUITexture)gameObject.GetComponent(typeof(GUITexture));
			
			if (guiComp != null)
			{
				guiComp.enabled = true;
				guiComp.pixelInset = new Rect(0f, 0f, Screen.width, Screen.height);
				guiComp.color = From;
			}
		}

		public override void ReverseTrigger()
		{
            End();
		}
		
		public override void UpdateTime(float time, float deltaTime)
		{

            // Fraction of the action elapsed. Color.Lerp clamps it to 0..1, so with Duration 2 and
            // time 1 the overlay is halfway from clear to black.
            float transition = time / this.Duration;
			FadeToColor(From, To, transition);
		}

        public override void SetTime(float time, float deltaTime)
        {
			GUITexture guiComp = (GUITexture)gameObject.GetComponent(typeof(GUITexture));
			
			if (guiComp != null)
			{
                // Scrubbing inside the action shows and recolors the overlay; any time outside it
                // hides the overlay.
                if (time >= 0 && time <= this.Duration)
                {
                    guiComp.enabled = true;
                    UpdateTime(time, deltaTime);
                }
                else
                {
                    if (guiComp.enabled == true)
                        guiComp.enabled = false;
                }
			}
        }

        public override void End()
        {
			GUITexture guiComp = (GUITexture)gameObject.GetComponent(typeof(GUITexture));
			
			if (guiComp != null)
			{
				guiComp.enabled = false;
			}
        }

        public override void ReverseEnd()
        {
			GUITexture guiComp = (GUITexture)gameObject.GetComponent(typeof(GUITexture));
			
			if (guiComp != null)
			{
				guiComp.enabled = true;
				// Screen size is read again here so the overlay covers the current resolution.
				guiComp.pixelInset = new Rect(0f, 0f, Screen.width, Screen.height);
				guiComp.color = To;
			}
		}
		
        public override void Stop()
        {
			GUITexture guiComp = (GUITexture)gameObject.GetComponent(typeof(GUITexture));
			
			if (guiComp != null)
			{
				guiComp.enabled = false;
			}
        }
		
		private void FadeToColor(Color from, Color to, float transition)
		{
			GUITexture guiComp = (GUITexture)gameObject.GetComponent(typeof(GUITexture));
			if (guiComp != null)
			{
				guiComp.color = Color.Lerp(from, to, transition);
			}
		}
	}
}
