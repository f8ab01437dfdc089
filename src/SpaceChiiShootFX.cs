/*
 * A one-shot Spine effect: each time it is enabled after Start, it applies Skin and plays
 * Animation once without looping, then deactivates its object when the animation completes.
 */
namespace Pankapu
{
	using Spine;
	using Spine.Unity;

	/// <summary> Associated to the different anim </summary>
	public class SpaceChiiShootFX : GameElement
	{
		///<summary> Animations </summary>
		public SkeletonAnimation Body;

		public string Skin {get; set;}
		public string Animation = "OK_attack";

		/// <summary>
		/// OnEnable can run before Start, so updateSkeleton does nothing until Start sets this
		/// flag. On the first activation, Start performs the setup itself.
		/// </summary>
		private bool m_isInitialized = false;

		public const string SKIN_BLUE = "Blue";

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.Body = null;
		}

		protected override void Start()
		{
			base.Start();

			// Add a call back when an animation has ended
			this.m_isInitialized = true;
			// The completion callback is subscribed once, in Start, and is reused on every later
			// enable.
			this.Body.state.Complete += onAnimationCompleteEventHandler;
			this.updateSkeleton();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.updateSkeleton();
		}

		private void updateSkeleton()
		{
			if(this.m_isInitialized)
			{
				this.Body.skeleton.SetSkin(this.Skin);
				this.Body.state.SetAnimation(0, this.Animation, false);
			}
		}

		private void onAnimationCompleteEventHandler(TrackEntry trackEntry)
		{
			this.gameObject.SetActive(false);
		}
	}
}
