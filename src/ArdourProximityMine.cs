/*
 * A thrown gravity mine that plays its looping animation and throw sound from Initialize and does
 * nothing in RunImpl. On impact it stops moving, moves to ExplosionLayer and plays the one-shot
 * Explosion animation. When that animation completes, it unsubscribes, clears its ground and
 * deactivates itself. Awake stores the renderer's starting sorting layer so that Initialize can
 * restore it when the mine is reused.
 */
using UnityEngine;
using Spine.Unity;

namespace Pankapu
{
	public class ArdourProximityMine : GravityProjectile
	{
		public SkeletonAnimation	Body;
		public Renderer				BodyRenderer;
		[SortingLayer]
		public int					ExplosionLayer;

		public FMODUnity.StudioEventEmitter	ThrowEmitter;
		public FMODUnity.StudioEventEmitter	ExplosionEmitter;

		private int								m_initialSortingLayer;

		protected override void Awake ()
		{
			base.Awake();
			m_initialSortingLayer = BodyRenderer.sortingLayerID;
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy();
			Body = null;
			BodyRenderer = null;
			ThrowEmitter = null;
			ExplosionEmitter = null;
		}

		public override void Initialize ()
		{
			base.Initialize ();

			ThrowEmitter.Play ();

			Body.state.SetAnimation (0, "Loop", true);

			// This undoes the ExplosionLayer switch from the mine's last impact.
			BodyRenderer.sortingLayerID = m_initialSortingLayer;
		}

		public override void RunImpl (float deltaTime)
		{
		}

		protected override void impactImpl ()
		{
			MovementEnabled = false;
			BodyRenderer.sortingLayerID = ExplosionLayer;

			Body.state.SetAnimation (0, "Explosion", false);
			// Complete fires for any animation that finishes on this state. The handler removes
			// itself on the first completion, so handlers do not pile up across impacts.
			Body.state.Complete += onAnimationCompleteEventHandler;

			ThrowEmitter.Stop ();
			ExplosionEmitter.Play ();
		}

		private void onAnimationCompleteEventHandler (Spine.TrackEntry trackEntry)
		{
			Body.state.Complete -= onAnimationCompleteEventHandler;

			ClearGround ();

			gameObject.SetActive (false);
		}
	}
}
