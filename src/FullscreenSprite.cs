using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class FullscreenSprite : GameElement
	{
		public SpriteRenderer Renderer;
		public bool HideInEditor;
		public bool KeepAspectRatio = true;

		#region GameElement implementation

		/// <summary>
		/// In the editor, outside play mode, with HideInEditor set, the renderer stays hidden and
		/// the base registration is skipped.
		/// </summary>
		protected override void OnEnable()
		{
			if (!Application.isEditor || Application.isPlaying || !HideInEditor)
			{
				base.OnEnable();
				Renderer.enabled = true;
			}
			else
			{
				Renderer.enabled = false;
			}
		}

		/// <summary>
		/// Re-enables the renderer so a sprite hidden in the editor shows again once the component
		/// is turned off.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();
			Renderer.enabled = true;
		}

		public override bool HasLateRun
		{
			get { return true; }
		}

		public override void LateRun()
		{
			base.LateRun();

			UpdateDisplay();
		}

		#endregion

		private void UpdateDisplay()
		{
			if (Renderer)
			{
				// Scale is reset before reading the sprite bounds so each pass starts from a unit
				// scale instead of compounding the previous frame's scale.
				transform.localScale = Vector3.one;
				float width = Renderer.sprite.bounds.size.x;
				float height = Renderer.sprite.bounds.size.y;
				float ratio = width / height;

				Camera camera = Camera.main;
				float cameraHeight = camera.orthographicSize * 2;
				float cameraWidth = cameraHeight * camera.aspect;

				Vector3 targetScale = new Vector3();
				if (!KeepAspectRatio)
				{
					// Si on veut pas respecter le ratio de la sprite
					targetScale.x = cameraWidth / width;
					targetScale.y = cameraHeight / height;
				}
				else if (ratio > camera.aspect)
				{
					// Si le ratio de la sprite est plus "large" que la camera
					targetScale.y = cameraHeight / height;
					targetScale.x = cameraHeight / height;
				}
				else
				{
					// Si le ratio de la sprite est plus "haute" que la camera
					targetScale.x = cameraWidth / width;
					targetScale.y = cameraWidth / width;
				}

				// On fournit les résultats à la localscale
				transform.localScale = targetScale;

				// On le fout au centre de l'écran
				transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y, transform.position.z);
			}
		}
	}
}
