using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Listens to one platform generator and sometimes places a life orb above a newly generated
    /// platform.
    /// </summary>
    public class GangreynBossLifeGenerator : MonoBehaviour
    {
        public GangreynBossController Controller;
        public FollowingTrackPlatformGenerator Generator;

        void Awake()
        {
            Generator.PlatformGenerated += onPlatformGenerated;
        }

        void OnDestroy()
        {
            Controller = null;
            if (Generator)
            {
                Generator.PlatformGenerated -= onPlatformGenerated;
            }
            Generator = null;
        }

        void onPlatformGenerated(FollowingTrackPlatformGenerator generator, FollowingTrackPlatform platform)
        {

            // All three conditions must hold: the player is at or below half of maximum life, an
            // integer draw from 0 to 29 gives 0 (a 1 in 30 chance), and no pooled orb is active,
            // so at most one orb exists at a time.
            bool mustCreate =
                Player.Singleton.LifePointsFeature.Value <= Player.Singleton.LifePointsFeature.MaxValue * .5f
                && Random.Range(0, 30) == 0
                && !Controller.LifeOrbPool.Items.Find(x => x.activeSelf);

            if (mustCreate)
            {
                GameObject lifeOrb = Controller.LifeOrbPool.GetObject();
                // The orb starts 2 units above the platform and is then snapped to the ground by
                // its gravity behaviour.
                lifeOrb.transform.position = platform.Position + Vector3.up * 2;
                lifeOrb.SetActive(true);

                GravityBehaviour gravity = lifeOrb.GetComponent<GravityBehaviour>();
                gravity.WarpToGround();

                // Adds the component only if it is missing, so a reused orb does not get a second
                // one.
                if (!lifeOrb.GetComponent<GangreynBossOrbLife>())
                {
                    lifeOrb.AddComponent<GangreynBossOrbLife>();
                }
            }
        }
    }
}
