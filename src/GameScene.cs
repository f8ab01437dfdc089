/*
 * Scene-level singleton that holds the UI canvas, initializes the mytholith popup on awake and, in
 * edit mode too, draws a world-fixed grid of screen-sized rectangles around the scene view camera.
 */
using UnityEngine;

namespace Pankapu{
	[ExecuteInEditMode]
	public class GameScene : InSceneSingleton<GameScene> {
		public Canvas UICanvas;

		public Vector2 ScreenSize = new Vector2 (25.0f, 14.0f);
		public Vector2 ScreenOffset = new Vector2 (4.0f, 4.0f);
		public Vector3 PositionOffset = new Vector3(-10.0f, -1.0f);
		public Color GridColor = Color.white;

		public GameScene(){
		}
		public override void AwakeImpl(){
			// Initialize the MytholithPopup instance
			MytholithPopup.Initialize();
		}
		/// <summary>
		/// Each cell is ScreenSize plus a ScreenOffset gap, and the loops cover 1200 units either
		/// side of the camera in x and 800 in y.
		/// </summary>
		void OnDrawGizmos(){
			Vector3 cameraPosition = Camera.current.transform.position;

			float gridHeight = ScreenSize.y + ScreenOffset.y;
			float gridWidth = ScreenSize.x + ScreenOffset.x;

			for (float y = cameraPosition.y - 800; y < cameraPosition.y + 800; y += gridHeight) {
				for (float x = cameraPosition.x - 1200; x < cameraPosition.x + 1200; x += gridWidth) {
					// Despite the name, this is the rectangle's lower-left corner, snapped to a
					// cell multiple so the grid stays fixed as the camera moves. With width 29 and
					// x 100, floor(3.45) * 29 = 87, then offset -10 gives 77, drawing 77 to 102
					// and leaving a 4-unit gap.
					Vector3 gridCenter = new Vector3 (Mathf.Floor(x / gridWidth) * gridWidth, Mathf.Floor(y / gridHeight) * gridHeight, 0.0f);

					gridCenter.x += PositionOffset.x;
					gridCenter.y += PositionOffset.y;

					Vector3 topRightCorner = new Vector3 (gridCenter.x + ScreenSize.x, gridCenter.y + ScreenSize.y, 0.0f);

					Gizmos.color = GridColor;
					Gizmos.DrawLine(new Vector3(gridCenter.x, gridCenter.y), new Vector3(gridCenter.x, topRightCorner.y));
					Gizmos.DrawLine(new Vector3(gridCenter.x, topRightCorner.y), new Vector3(topRightCorner.x, topRightCorner.y));
					Gizmos.DrawLine(new Vector3(topRightCorner.x, topRightCorner.y), new Vector3(topRightCorner.x, gridCenter.y));
					Gizmos.DrawLine(new Vector3(topRightCorner.x, gridCenter.y), new Vector3(gridCenter.x, gridCenter.y));
				}
			}
		}
	}

}
