/*
 * A charged bow variant that, after the base sets up each arrow, copies the configured
 * vulnerability-to-bravery factor and duration onto it. The cast assumes the projectile is an
 * ArdourChargedBowInyanProjectile.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourChargedBowInyan : ArdourChargedBow
    {
		public float VulnerabilityToBraveryDamagesFactor = 2f;
		public float VulnerabilityToBraveryDuration = 10f;

        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            base.InitializeProjectile(projectile, timeElapsedSinceThrow, index);
            var arrow = projectile as ArdourChargedBowInyanProjectile;
            arrow.InyanVulnerabilityToBraveryDamagesFactor = VulnerabilityToBraveryDamagesFactor;
            arrow.InyanVulnerabilityToBraveryDuration = VulnerabilityToBraveryDuration;
        }
    }
}
