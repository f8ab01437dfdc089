using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Displays the frame rate on screen
    /// </summary>
    public class FPSDisplay : MonoBehaviour {
        int frameCount = 0;
        double dt = 0f;
        double fps = 0f;
        double updateRate = 4.0;

        void Update()
        {
            ++frameCount;
            dt += Time.deltaTime;

            // Refreshes 4 times a second. The window's time restarts at zero with its frame count,
            // so each average covers only the frames it counts.
            if (dt > 1.0 / updateRate)
            {
                // Averages over the window. For example, 16 frames in 0.26 s gives about 61.5 fps.
                fps = frameCount / dt;
                frameCount = 0;
                dt = 0;
            }
        }
        
        void OnGUI()
        {
            int w = Screen.width;
            int h = Screen.height;

            GUIStyle style = new GUIStyle();

            // Text and label height are both 2% of the screen height.
            Rect rect = new Rect(0, 0, w, h * 2 / 100);

            style.alignment = TextAnchor.UpperLeft;
            style.fontSize = h * 2 / 100;
            style.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            string text = string.Format("{0:0.} fps", fps);

            GUI.Label(rect, text, style);
        }
    }
}
