/*
 * Spawns track-following platforms from a pool each time the sequencer enables this item. The pool
 * is built in Awake from PlatformPrefab and parented under the track's transform. GeneratePlatform
 * copies the track and movement settings onto the pooled platform's follower and resets its
 * timers. It then starts the follower with the sequencer's elapsed time, activates the object and
 * raises PlatformGenerated.
 */
namespace Pankapu
{
	public class FollowingTrackPlatformGenerator
		: SequencerItem
	{
		public delegate void PlatformGeneratedEventHandler(FollowingTrackPlatformGenerator generator, FollowingTrackPlatform platform);

		public event PlatformGeneratedEventHandler PlatformGenerated;

		public Track Path;
		public FollowingTrackPlatform PlatformPrefab;
		public int PlatformBasePoolSize = 1;
		public bool PlatformDestroyAtEnd = true;
		public bool ReverseDirectionAtEnd = true;
		public bool OverridePlatformSpeed;
		public float PlatformSpeed = 4f;
		public bool GoForward = true;
		public int StartEdge;
		public float StartEdgeDistanceProgress;

		private MonoBehaviourPool<FollowingTrackPlatform> m_platformsPool;

		public override bool IsGenerator { get { return true; } }

		protected override void Awake()
		{
			base.Awake();

			this.EnabledFromSequence += onEnabledFromSequenceEventHandler;

			// Path must be assigned before Awake because its transform is the parent of the pooled
			// platforms.
			m_platformsPool = new MonoBehaviourPool<FollowingTrackPlatform>(PlatformPrefab, PlatformBasePoolSize, true, this.Path.CachedTransform);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			EnabledFromSequence -= this.onEnabledFromSequenceEventHandler;

			Path = null;
			PlatformPrefab = null;
			if (m_platformsPool != null)
			{
				m_platformsPool.Destroy();
				m_platformsPool = null;
			}
		}

		private void onEnabledFromSequenceEventHandler(SequencerItem source, EnabledEventArgs args)
		{
			this.GeneratePlatform(args.TimeElapsed);
		}

		#region Generator Local Member(s)

		public void GeneratePlatform(float timeElapsed = 0f)
		{
			var platform = m_platformsPool.GetObject();
			platform.Follower.Track = Path;
			platform.Follower.StartEdge = StartEdge;
			platform.Follower.StartEdgeDistanceProgress = StartEdgeDistanceProgress;
			platform.Follower.GoForward = GoForward;
			platform.Follower.ReverseDirectionAtEnd = ReverseDirectionAtEnd;
			if (OverridePlatformSpeed)
			{
				// Without the override, the follower keeps whatever speed it already has, which
				// for a reused pooled platform can be a value set during an earlier use.
				platform.Follower.Speed = PlatformSpeed;
			}
			platform.DestroyAtEnd = PlatformDestroyAtEnd;
			platform.IsActive = true;
			platform.Initialize();
			// All settings are copied before the follower is initialised, and the elapsed time
			// from the sequencer event is passed on.
			platform.Follower.Initialize(timeElapsed);
			// Activating last means the platform's OnEnable runs with every setting already in
			// place.
			platform.gameObject.SetActive(true);

			if (PlatformGenerated != null)
			{
				PlatformGenerated(this, platform);
			};
		}

		#endregion
	}
}
