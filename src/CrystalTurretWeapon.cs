/*
 * Beam weapon of the crystal turret. When the attack indicator starts, it aims the beam straight
 * at the enemy target. While activated, it turns the beam toward the target at a limited angular
 * speed and deactivates itself after Lifespan seconds. computeBeam casts a 2D ray along the
 * current direction, stretches this transform along x to the nearest blocking hit or to the
 * maximum length, and places the impact effect at that end. m_beamDirectionSetted gates steering
 * between the indicator start and deactivation.
 */
namespace Pankapu
{
    public class CrystalTurretWeapon : HittingWeapon
    {
        public float Lifespan = 0.5f;
        public UnityEngine.LineRenderer Beam;
        public float BeamStartPos = 0.3f;
        public float BeamMaxLength = 30f;
        public UnityEngine.LayerMask BeamObstacle;
        public float BeamRotationSpeed = 3f;
        public ParticleSystemController BeamFX;

        /// <summary>
        /// Set when the indicator starts and cleared on deactivation; Run steers only while it is
        /// true.
        /// </summary>
        private bool m_beamDirectionSetted;
        private UnityEngine.Vector3 m_beamDirection;
        /// <summary>
        /// Unmirrored world angle in degrees of the last computed beam; each frame's turn starts
        /// from it.
        /// </summary>
        private float m_currentWorldRotation;
        private float m_lifespanTimer;

        /// <summary>
        /// Allocated on first use and holds up to 10 hits; further hits are dropped.
        /// </summary>
        private UnityEngine.RaycastHit2D[] m_raycastResults;

        public UnityEngine.Vector3 TargetPosition
        {
            get
            {
                // The aim point is the center of the bounds of the enemy target's main weapon hit
                // collider, read fresh on every access.
                return InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.CurrentCollider.bounds.center;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.Beam = null;
            this.BeamFX = null;
            this.m_raycastResults = null;
        }

        public override void Run()
        {
            base.Run();

            if (this.IsActivated)
            {
                // Time since activation, reset in onWeaponActivationImpl.
                this.m_lifespanTimer += UnityEngine.Time.deltaTime;

                if (this.m_lifespanTimer > this.Lifespan)
                    this.Desactivate();
                else if (this.m_beamDirectionSetted)
                {
                    // World angle in degrees from the weapon to the target.
                    float angleDirection = UnityEngine.Mathf.Atan2(this.TargetPosition.y - this.Position.y,
                                                                   this.TargetPosition.x - this.Position.x) * UnityEngine.Mathf.Rad2Deg;


                    // Turns at most BeamRotationSpeed degrees per second along the shorter way.
                    // With the default 3 and a 0.02 s frame, that is at most 0.06 degrees per
                    // frame. The result is converted to radians for Cos and Sin.
                    float angle = UnityEngine.Mathf.MoveTowardsAngle(this.m_currentWorldRotation, 
                                                                     angleDirection, 
                                                                     this.BeamRotationSpeed * UnityEngine.Time.deltaTime) * UnityEngine.Mathf.Deg2Rad;
                    // Rebuilds a unit direction from the angle; z is left as it was.
                    this.m_beamDirection.x = UnityEngine.Mathf.Cos(angle);
                    this.m_beamDirection.y = UnityEngine.Mathf.Sin(angle);

                    this.computeBeam();
                }
            }
        }

        private void computeBeam()
        {
            if (this.m_raycastResults == null)
                this.m_raycastResults = new UnityEngine.RaycastHit2D[10];

            UnityEngine.RaycastHit2D raycastResult = new UnityEngine.RaycastHit2D();

            float result = float.PositiveInfinity;
            // The ray starts 2 units out along the beam and covers BeamMaxLength - 2, so it ends
            // BeamMaxLength from the weapon; colliders within the first 2 units are not detected.
            UnityEngine.Vector2 originPoint = this.Position + this.m_beamDirection * 2f;
            int count = UnityEngine.Physics2D.RaycastNonAlloc(originPoint, this.m_beamDirection, this.m_raycastResults,
                                                              this.BeamMaxLength - 2f, this.BeamObstacle);
            for(int i = 0; i < count; i++)
            {
                UnityEngine.RaycastHit2D raycastHit = this.m_raycastResults[i];

                // Keeps the nearest qualifying hit by fraction, so the order of hits in the buffer
                // does not matter.
                if(raycastHit.fraction < result)
                {
                    Actor actor;
                    // An actor found on the collider, directly or through its position collider,
                    // stops the beam only if its type differs from the owner's and CheckBlock from
                    // the weapon position returns true. Other actors are passed through.
                    if (Pankapu.Helper.ColliderUtils.TryGetActor(raycastHit.collider, out actor) ||
                        Pankapu.Helper.ColliderUtils.TryGetPositionCollider(raycastHit.collider, out actor))
                    {
                        if(actor.ActorType != this.Owner.ActorType && actor.CheckBlock(this.Position))
                        {
                            raycastResult = raycastHit;
                            result = raycastHit.fraction;
                        }
                    }
                    else
                    {
                        // Any collider without an actor stops the beam.
                        raycastResult = raycastHit;
                        result = raycastHit.fraction;
                    }  
                }                    
            }

            float size;
            // A default RaycastHit2D has no collider and converts to false, so true here means a
            // qualifying hit was kept.
            if (raycastResult)
            {
                size = UnityEngine.Vector3.Distance(raycastResult.point, this.Position);
                // Beam length is held in the x scale and measured from the weapon position, not
                // from the ray origin.
                this.CachedTransform.localScale = new UnityEngine.Vector3(size, 1f, 1f);
                this.BeamFX.transform.position = raycastResult.point;
            }
            else
            {
                this.CachedTransform.localScale = new UnityEngine.Vector3(this.BeamMaxLength, 1f, 1f);
                this.BeamFX.transform.position = this.Position + this.BeamMaxLength * this.m_beamDirection;
            }

            // The start point is divided by the x scale. At length 10, 0.3 / 10 = 0.03, which
            // scaled by 10 lands 0.3 units out.
            this.Beam.SetPosition(0, new UnityEngine.Vector3(this.BeamStartPos / this.CachedTransform.localScale.x, 0f, 0f));

            this.m_currentWorldRotation = UnityEngine.Mathf.Atan2(this.m_beamDirection.y, this.m_beamDirection.x) * UnityEngine.Mathf.Rad2Deg;
            // x is negated when the owner faces left, mirroring the local rotation. A world
            // direction of (-1, 0) then gives Atan2(0, 1) = 0 degrees.
            float rotationBeam = UnityEngine.Mathf.Atan2(this.m_beamDirection.y, this.Owner.LookingToTheRight ? this.m_beamDirection.x : -this.m_beamDirection.x) * UnityEngine.Mathf.Rad2Deg;
            this.CachedTransform.rotation = UnityEngine.Quaternion.Euler(0, 0, rotationBeam);
        }

        protected override void onAttackStartIndicatorImpl()
        {
            base.onAttackStartIndicatorImpl();

            // Detached so that its world position, set in computeBeam, is not carried along by
            // this object.
            this.BeamFX.transform.SetParent(null);
            this.m_beamDirectionSetted = true;
            // The first aim points straight at the target; later frames only turn toward it.
            this.m_beamDirection = (this.TargetPosition - this.Position).normalized;

            // Sets the length, effect position and m_currentWorldRotation before Run starts
            // steering.
            this.computeBeam();
        }

        protected override void onAttackEndIndicatorImpl()
        {
            base.onAttackEndIndicatorImpl();
        }

        protected override void onWeaponActivationImpl()
        {
            base.onWeaponActivationImpl();

            this.Beam.enabled = true;

            // Lifespan counts from activation.
            this.m_lifespanTimer = 0f;

            this.BeamFX.EnableEmission = true;
        }

        protected override void onWeaponDesactivationImpl()
        {
            base.onWeaponDesactivationImpl();

            // Stops steering in Run until the next indicator start.
            this.m_beamDirectionSetted = false;
            this.Beam.enabled = false;

            this.BeamFX.EnableEmission = false;
        }
    }
}
