/*
 * Projectile obstacle with a body and a looping sound that rotates to face its direction of
 * motion. Awake unparents the start and end splash effects so they stay where they are placed
 * while the bubble moves. Initialize shows the start splash just below the launch point and
 * enables the collider. end shows the end splash just below the landing point, swaps the looping
 * sound for the splash sound and hides the body. The GameObject is deactivated only when the end
 * splash controller reports it is disabled.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class PoisonBubble : ProjectileObstacle
	{
		public GameObject	Body;
		
		/// <summary>
		/// Write-only; tints the end splash, and the generator sets it before launch.
		/// </summary>
		public Color		SplashColor { set { EndSplashFXRenderer.color = value; } }
		public Transform StartSplashFXTransform;
		public Transform EndSplashFXTransform;
		public SpriteRenderer EndSplashFXRenderer;
		public AnimatorController	EndSplashFXController;
		
		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter StaticEmitter;
		public FMODUnity.StudioEventEmitter	SplashEmitter;

		private EventHandler	m_disabledEventHandler;

		protected override void Awake()
		{
			base.Awake();
			
			m_disabledEventHandler = OnSplashFXControllerDisabledEventHandler;
			
			StartSplashFXTransform.parent = null;
			EndSplashFXTransform.parent = null;
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			Body = null;
			
			StartSplashFXTransform = null;
			EndSplashFXTransform = null;
			EndSplashFXRenderer = null;
			EndSplashFXController = null;
			
			StaticEmitter = null;
			SplashEmitter = null;

			m_disabledEventHandler = null;
		}
		public override void Initialize(float timeEplased)
		{
			base.Initialize(timeEplased);
			
			Collider.enabled = true;
			Body.SetActive(true);
			
			StaticEmitter.Play();
			
			StartSplashFXTransform.position = StartPosition - new Vector3(0f, 0.2f, 0f);
			StartSplashFXTransform.gameObject.SetActive(true);
		}
		public override void Run()
		{
			base.Run ();
			
			// Converts the velocity angle from radians to degrees, e.g. velocity (1, 1) gives 45°;
			// Velocity is refreshed by the base Run just before.
			m_transform.eulerAngles = new Vector3(m_transform.eulerAngles.x, m_transform.eulerAngles.y, Mathf.Atan2(Velocity.y, Velocity.x) * 57.29578f);
		}
		
		protected override void end()
		{
			EndSplashFXTransform.position = EndPosition - new Vector3(0f, 0.2f, 0f);
			EndSplashFXTransform.gameObject.SetActive(true);
			// The handler is kept in a field so the same delegate instance can be removed later.
			EndSplashFXController.Disabled += m_disabledEventHandler;
			
			Collider.enabled = false;
			
			StaticEmitter.Stop();
			SplashEmitter.Play();
			
			Body.SetActive(false);
		}
		private void OnSplashFXControllerDisabledEventHandler(object sender, EventArgs e)
		{
			gameObject.SetActive(false);
			// Removed after firing so a reused bubble does not register the handler twice.
			EndSplashFXController.Disabled -= m_disabledEventHandler;
		}
	}	
}
