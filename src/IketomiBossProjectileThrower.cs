/*
 * Fires boss projectiles at preset target transforms, either on demand or from two timed patterns
 * that Run advances each frame. Every shot works the same way: a target Transform is stored in
 * TargetPosition, then Use is called, and InitializeProjectile places the new projectile on that
 * target, turned a further -90 degrees about z. Auto shoot steps through TargetPositions and fires
 * each chosen index together with the index half the array away. Area shoot fires two bands of
 * targets per volley, at an interval that shrinks over its duration, and switches itself off when
 * the duration runs out.
 */
using UnityEngine;

namespace Pankapu
{
    // le lanceur de projectile pour iketomi boss. Il permet de tirer vers une position voulue
    public class IketomiBossProjectileThrower : ThrowingWeapon
    {
        public Transform TargetPosition;
        public Transform[] TargetPositions;

        public CircleCollider2D TargetCollider;
        public Transform TargetColliderTransform;

        public PlayMakerFSM LeftToRight;
        public PlayMakerFSM RightToLeft;

        public LayerMask LavaPuddleLayer;

        public bool AutoShootEnabled
        {
            get;
            private set;
        }

        public bool AreaShootEnabled
        {
            get;
            private set;
        }

        private float m_autoShootTimer;
        private float m_autoShootInterval;
        private int m_autoShootIndex;
        private int m_autoShootIndexOffset;
        private int m_atuoShootProjectileCount;

        private float m_areaShootTimer;
        private float m_areaShootStartInterval;
        private float m_areaShootTargetInterval;
        private float m_areaShootCurrentInterval;
        private float m_areaShootTimerFull;
        private float m_areaShootTimerDuration;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            TargetPosition = null;
            TargetPositions = null;

            TargetCollider = null;
            TargetColliderTransform = null;

            LeftToRight = null;
            RightToLeft = null;
        }

        /// <summary>
        /// Each projectile takes whatever TargetPosition is current, so callers set it before every
        /// Use; the cast expects an IketomiBossProjectile.
        /// </summary>
        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            var bossProjectile = projectile as IketomiBossProjectile;

            bossProjectile.TargetCollider = TargetCollider;
            bossProjectile.TargetColliderTransform = TargetColliderTransform;

            bossProjectile.Position = TargetPosition.position;
            bossProjectile.EulerAngles = TargetPosition.eulerAngles + new Vector3(0, 0, -90.0f);
        }

        public void ShootAtTarget(Transform targetPosition)
        {
            TargetPosition = targetPosition;
            Use();
        }

        public override void Run()
        {
            base.Run();

            if (AutoShootEnabled)
            {
                m_autoShootTimer += Time.deltaTime;

                // The timer starts equal to the interval, so the first volley fires on the first
                // Run after StartAutoShoot that adds any time.
                if (m_autoShootTimer > m_autoShootInterval)
                {
                    for (int i = 0; i < m_atuoShootProjectileCount; i++)
                    {
                        // Each pass fires at the current index and at its opposite, then steps the
                        // index, so a projectile count of 3 fires six projectiles.
                        TargetPosition = TargetPositions[m_autoShootIndex];

                        m_autoShootTimer -= m_autoShootInterval;
                        Use();

                        TargetPosition = TargetPositions[getOppositeIndex()];
                        Use();

                        incrementAutoShootIndex();
                    }
                }
            }

            if (AreaShootEnabled)
            {
                m_areaShootTimer += Time.deltaTime;
                m_areaShootTimerFull += Time.deltaTime;

                if (m_areaShootTimer > m_areaShootCurrentInterval)
                {
                    m_areaShootTimer -= m_areaShootCurrentInterval;

                    // The new interval only applies to the next volley. t grows twice as fast as
                    // elapsed time and Mathf.Lerp clamps it, so the target interval is reached
                    // halfway through: start 1, target 0.2, duration 10 and 2.5 s elapsed give t
                    // 0.5 and an interval of 0.6.
                    m_areaShootCurrentInterval = Mathf.Lerp(m_areaShootStartInterval, m_areaShootTargetInterval, (m_areaShootTimerFull / m_areaShootTimerDuration) * 2.0f);

                    float playerAngle = Player.Singleton.EulerAngles.z;

                    // Brings the player's z angle into 0..360 so the quadrant tests below cover
                    // every value.
                    for (; playerAngle < 0; playerAngle += 360) { }
                    for (; playerAngle > 360; playerAngle -= 360) { }


                    int offset, randomOffset;

                    // Four bands of TargetPositions indices, end exclusive, so each band is five
                    // targets; the modulo below wraps indices past the array end.
                    var leftStarts = new int[4] { 22, 28, 34, 40 };
                    var leftEnds = new int[4] { 27, 33, 39, 45 };

                    // Chooses the band from the player's quadrant: above 45 up to 135 gives band
                    // 3, up to 225 band 2, up to 315 band 1, and every other angle band 0.
                    if (playerAngle > 45 && playerAngle <= 135)
                    {
                        offset = 3;
                    }
                    else if (playerAngle > 135 && playerAngle <= 225)
                    {
                        offset = 2;
                    }
                    else if (playerAngle > 225 && playerAngle <= 315)
                    {
                        offset = 1;
                    }
                    else
                    {
                        offset = 0;
                    }

                    int start = leftStarts[offset];
                    int end = leftEnds[offset];

                    for (int i = start; i < end; i++)
                    {
                        TargetPosition = TargetPositions[i % TargetPositions.Length];
                        Use();
                    }

                    // Redraws until the band differs from the player's, so each volley covers two
                    // distinct bands, ten targets in all.
                    do
                    {
                        randomOffset = Random.Range(0, 4);
                    }
                    while (randomOffset == offset);

                    start = leftStarts[randomOffset];
                    end = leftEnds[randomOffset];
                    for (int i = start; i < end; i++)
                    {
                        TargetPosition = TargetPositions[i % TargetPositions.Length];
                        Use();
                    }
                }

                // Tested after the volley, so a volley due on the last frame still fires before
                // the pattern turns itself off.
                AreaShootEnabled = m_areaShootTimerFull < m_areaShootTimerDuration;
            }
        }

        /// <summary>
        /// Steps by m_autoShootIndexOffset and wraps one step past either end: with 8 targets,
        /// index 7 plus 1 becomes 0, and index 0 minus 1 becomes 7.
        /// </summary>
        private void incrementAutoShootIndex()
        {
            m_autoShootIndex += m_autoShootIndexOffset;

            if (m_autoShootIndex < 0)
            {
                m_autoShootIndex = TargetPositions.Length - 1;
            }
            else if (m_autoShootIndex == TargetPositions.Length)
            {
                m_autoShootIndex = 0;
            }
        }

        /// <summary>
        /// With 8 targets, index 6 gives 6 + 4 = 10, which wraps to 2.
        /// </summary>
        private int getOppositeIndex()
        {
            int oppositeIndex = m_autoShootIndex + TargetPositions.Length / 2;

            if (oppositeIndex > TargetPositions.Length - 1)
            {
                oppositeIndex -= TargetPositions.Length;
            }

            if (oppositeIndex < 0)
            {
                oppositeIndex += TargetPositions.Length;
            }

            return oppositeIndex;
        }

        public void StartAutoShoot(int offset, int projectileCount, float interval)
        {
            AutoShootEnabled = true;
            m_autoShootTimer = interval;
            m_autoShootInterval = interval;
            m_autoShootIndex = 0;
            m_autoShootIndexOffset = offset;
            m_atuoShootProjectileCount = projectileCount;
        }

        public void EndAutoShoot()
        {
            AutoShootEnabled = false;
        }

        public void StartAreaShoot(float interval, float targetInterval, float duration)
        {
            AreaShootEnabled = true;
            m_areaShootTimer = interval;
            m_areaShootTimerFull = 0;
            m_areaShootStartInterval = interval;
            m_areaShootTargetInterval = targetInterval;
            m_areaShootCurrentInterval = interval;
            m_areaShootTimerDuration = duration;
        }

        public void EndAreaShoot()
        {
            AreaShootEnabled = false;
        }

        /// <summary>
        /// A positive Mathf.DeltaAngle from the player's z angle to this object's enables
        /// RightToLeft; zero or negative enables LeftToRight.
        /// </summary>
        public void SideToSideShoot()
        {
            var playerAngle = Player.Singleton.EulerAngles.z;
            var deltaAngle = Mathf.DeltaAngle(playerAngle, EulerAngles.z);

            if (deltaAngle > 0)
            {
                RightToLeft.enabled = true;
            }
            else
            {
                LeftToRight.enabled = true;
            }
        }
    }
}
