/*
 * A lethal mushroom that explodes when its proximity activator's timer starts. The timer start
 * plays the explosion animation and sound, and the skeleton hides when the animation completes.
 * Lethal-zone activation shows an explosion effect and shakes the camera, and the whole object
 * deactivates once that effect disables itself. Before the explosion, the skeleton animates only
 * while its renderer is visible.
 */
using UnityEngine;
using Pankapu.Helper;
using Spine.Unity;
using FMODUnity;


using EventHandler = System.EventHandler;

namespace Pankapu
{
	public class UnderTheRoots_ExplodingMushroom : LethalZoneProximityActivator
	{
		public SkeletonAnimation Skeleton;
		public MeshRenderer SkeletonRenderer;

		public AnimatorController ExplosionFX;

		public StudioEventEmitter ExplosionEmitter;

		private bool m_skeletonIsEnabled;
		private bool m_explosionEnabled;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Skeleton = null;
			SkeletonRenderer = null;
			ExplosionFX = null;
			ExplosionEmitter = null;
		}

		protected override void Start()
		{
			base.Start();

			m_explosionEnabled = false;
			m_skeletonIsEnabled = true;

			Spine.TrackEntry idle = Skeleton.state.GetCurrent(0);

			// The idle track starts at a random time so that several mushrooms do not animate in
			// step.
			idle.TrackTime = Random.Range(0f, idle.AnimationEnd);
		}

		public override void Run()
		{
			base.Run();

			//Don't try change skeleton visibility is the explosion is enabled
			// -> addition of "Complete" event could cause a unwanted reset of the skeleton's visibility
			if (!m_explosionEnabled)
			{
				bool renderedVisible = SkeletonRenderer.isVisible;

				if (m_skeletonIsEnabled != renderedVisible)
				{
					m_skeletonIsEnabled = renderedVisible;
					Skeleton.enabled = renderedVisible;
				}
			}
		}

		protected override void onTimerStartImpl()
		{
			base.onTimerStartImpl();

			m_explosionEnabled = true;

			// The skeleton is forced on even when off screen, so the explosion animation plays and
			// its Complete event fires.
			Skeleton.enabled = true;
			Skeleton.state.Complete += onAnimationComplete;

			Skeleton.state.SetAnimation(0, "OK_explosion", false);

			ExplosionEmitter.Play();
		}

		private void onAnimationComplete(Spine.TrackEntry trackEntry)
		{
			// The handler unsubscribes itself before hiding, so it runs only once per explosion.
			Skeleton.state.Complete -= onAnimationComplete;
			Skeleton.gameObject.SetActive(false);
		}

		protected override void onLethalZoneActivatedImpl()
		{
			base.onLethalZoneActivatedImpl();

			// The object stays active until the explosion effect reports that it is disabled, so
			// the effect can finish playing.
			ExplosionFX.Disabled += onAnimatorDisabledEventHandler;
			ExplosionFX.gameObject.SetActive(true);

			GameManager.Singleton.MainCamera.ShakeShakeShake(new Vector2(0.3f, 0.3f), 0.15f, false, default(Vector2), Math.EEasingType.Linear);
		}

		private void onAnimatorDisabledEventHandler(object sender, System.EventArgs e)
		{
			ExplosionFX.Disabled -= onAnimatorDisabledEventHandler;
			gameObject.SetActive(false);
		}
	}
}
