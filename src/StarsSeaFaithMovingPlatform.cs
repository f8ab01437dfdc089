/*
 * Each Run activates BodyOn while the linked FollowingTrackPlatform is active and BodyOff
 * otherwise, so only one of the two is active.
 */
using UnityEngine;

namespace Pankapu
{
	public class StarsSeaFaithMovingPlatform : GameElement
	{
		public FollowingTrackPlatform Target;
		public GameObject BodyOn;
		public GameObject BodyOff;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Target = null;
			BodyOn = null;
			BodyOff = null;
		}

		public override void Run()
		{
			base.Run();

			BodyOn.SetActive(Target.IsActive);
			BodyOff.SetActive(!Target.IsActive);
		}
	}
}
