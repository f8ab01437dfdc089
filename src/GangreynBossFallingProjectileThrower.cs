/*
 * Drops falling projectiles from the height of the first of its Positions, at the x of one
 * Position picked at random. It tries to avoid columns that already hold an active projectile.
 * Each projectile takes its fall speed from ProjectileSpeed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
    public class GangreynBossFallingProjectileThrower : ThrowingWeapon
    {
        public Transform[] Positions;

        public float ProjectileSpeed = 3.5f;

        List<GangreynBossFallingProjectile> m_throwedProjectiles = new List<GangreynBossFallingProjectile>();

        float m_initialY;
        protected override void Awake()
        {
            base.Awake();
            // Every projectile starts at this y, whichever Position supplies its x.
            m_initialY = Positions[0].transform.position.y;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Positions = null;
            m_throwedProjectiles = null;
        }

        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            GangreynBossFallingProjectile layerProjectile = (projectile as GangreynBossFallingProjectile);
            layerProjectile.Speed = ProjectileSpeed;

            float xPosition;
            int i = 0;

            // Makes up to 51 draws. A column counts as occupied when an active projectile is
            // within 0.1 of its x. If every draw is occupied, the last x is used anyway.
            do
            {
                xPosition = Positions[Random.Range(0, Positions.Length)].position.x;
                if (!m_throwedProjectiles.Find(item => Mathf.Abs(item.Position.x - xPosition) < .1f && item.gameObject.activeSelf))
                {
                    break;
                }
            }
            while (i++ < 50);

            layerProjectile.Position = new Vector3(xPosition, m_initialY, 0);

            // Each projectile instance is listed only once, so the occupancy check scans every
            // projectile thrown so far.
            if (!m_throwedProjectiles.Contains(layerProjectile))
            {
                m_throwedProjectiles.Add(layerProjectile);
            }

            // The attack ends as soon as the projectile is placed.
            EndAttack(false);
        }
    }
}
