/*
 * Spawns FollowingTrackPlatformDeprecated instances from a pool whenever the sequencer enables
 * this item. Awake subscribes to EnabledFromSequence and builds the pool from PlatformPrefab,
 * PlatformBasePoolSize and the transform of Path. Each enable takes a platform from the pool and
 * places it at the start of edge 0 on Path. It passes the sequence's elapsed time to Initialize
 * and then activates the platform.
 */
using UnityEngine;

namespace Pankapu
{
  [AddComponentMenu("")]
  [System.Obsolete("Use FollowingTrackPlatformGenerator instead")]
  public class MovingPlatformGeneratorDeprecated : SequencerItem
  {
    public TrackDeprecated Path;

    public FollowingTrackPlatformDeprecated PlatformPrefab;
    public int PlatformBasePoolSize = 1;
    public bool PlatformDestroyAtEnd = true;

    private MonoBehaviourPool<FollowingTrackPlatformDeprecated> m_platformsPool;

    public override bool IsGenerator
    {
      get { return true; }
    }

    protected override void Awake()
    {
      base.Awake();
      this.EnabledFromSequence += onEnabledFromSequenceEventHandler;
      // Path must be assigned before Awake, because its CachedTransform is read here.
      m_platformsPool = new MonoBehaviourPool<FollowingTrackPlatformDeprecated>(PlatformPrefab, PlatformBasePoolSize, true, Path.CachedTransform);
    }

    private void onEnabledFromSequenceEventHandler(SequencerItem source, EnabledEventArgs args)
    {
      GeneratePlatform(args.TimeElapsed);
    }

    public void GeneratePlatform(float timeElapsed = 0)
    {
      var golem = m_platformsPool.GetObject();
      golem.Path = Path;
      golem.StartEdge = 0;
      golem.StartEdgeDistanceProgress = 0;
      golem.DestroyAtEnd = PlatformDestroyAtEnd;
      golem.IsActive = true;
      // Initialize gets the elapsed time before the object is activated.
      golem.Initialize(timeElapsed);
      golem.gameObject.SetActive(true);
    }
  }
}
