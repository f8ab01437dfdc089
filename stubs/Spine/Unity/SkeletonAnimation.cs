// Stand-in for the Spine runtime for Unity (spine-unity): a skeleton whose animation state advances each frame.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : SkeletonRenderer
	{
		[NonSerialized] public AnimationState state;
		public bool loop;
		public float timeScale = 1f;
		[SerializeField] protected string _animationName;

		// Raised once the animation state exists (after Awake or Initialize).
		public event EventHandler StateCreated;

		public AnimationState AnimationState { get { return state; } }

		// Colour the game tints the skeleton with; held only (nothing is drawn). Transparent means no tint.
		public Color Tint { get; set; } = new Color(0f, 0f, 0f, 0f);

		// The animation playing on track 0; setting another name starts it with the loop flag, null or "" clears the track.
		public string AnimationName
		{
			get
			{
				if (!valid) return null;
				var entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set
			{
				if (_animationName == value && valid && state.GetCurrent(0) != null && state.GetCurrent(0).Animation.Name == value) return;
				_animationName = value;
				if (!valid) return;
				if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
				else state.SetAnimation(0, value, loop);
			}
		}

		public override void ClearState()
		{
			base.ClearState();
			state = null;
		}

		public override void Initialize(bool overwrite)
		{
			if (valid && !overwrite) return;
			base.Initialize(overwrite);
			state = new AnimationState(skeletonDataAsset != null ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(skeleton.Data));
			if (!string.IsNullOrEmpty(_animationName))
			{
				state.SetAnimation(0, _animationName, loop);
				Update(0);
			}
			StateCreated?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Update()
		{
			Update(Time.deltaTime);
		}

		// Advances the state by deltaTime * timeScale, then fires what the new times reach.
		public virtual void Update(float deltaTime)
		{
			if (!valid) return;
			state.Update(deltaTime * timeScale);
			state.Apply(skeleton);
			skeleton.UpdateWorldTransform();
		}
	}
}
