using Pankapu.Helper;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	public partial class GravityBehaviour : AbstractGravityBehaviour
	{
		/// <summary>
		/// Signature shared by horizontalDetection and verticalDetection, so detection can pass its
		/// caller's own method on to slideOnSlope, which reruns it from the end of a slope for the
		/// movement left over. The first ref is the movement being resolved and the second the
		/// perpendicular movement it may rewrite; the outs report the collider hit, its slope angle
		/// and its downhill direction.
		/// </summary>
		public delegate bool detectionDelegate( Vector2 centerOfCollider , Bounds positionColliderBounds , ref Vector2 deltaMovement , 
                                                ref Vector2 perpendicularDeltaMovement , bool addPerpendicularDeltaMovement , 
                                                bool firstCollisionDetection , out Collider2D collisionCollider , out float collisionSlope , 
                                                out Vector2 collisionSlopeGravityDirection );

		/// <summary>
		/// Slope angle in degrees, measured between a segment and the gravity perpendicular, that
		/// checkIfAngleIsObstacle compares against. With 60, a 45 degree ramp is walkable and a 70
		/// degree one blocks horizontal movement. Vertical sweeps invert the test, so that flat
		/// enough segments become the surfaces that stop a fall or a jump.
		/// </summary>
		[Range( 0 , 90 )]
		public float SlopeLimit = 60f;

		/// <summary>
		/// Distance probed along gravity after the element walks past a slope edge; ground found
		/// within it is snapped onto instead of falling. It is also the highest ledge, measured
		/// from the current ground line, that followGround may step up onto as new ground.
		/// </summary>
		public float GroundSnap = 0.5f;

        /// <summary>
        /// checkRoof shifts its two rays sideways in 0.05 steps while the accumulated shift is
        /// still within this value, so the last step can carry the shift up to one step past it;
        /// needing to go further counts as being crushed.
        /// </summary>
        [Tooltip("Max horizontal slide when hitting a roof on a MovingGround")]
        public float MaxHorizontalSlide = 0.25f;

        /// <summary>
        /// Solid platform layers, used alone by the roof raycasts and by the overlap queries that
        /// leave one-way platforms out, such as an upward vertical sweep.
        /// </summary>
        public LayerMask PlatformLayers;

        /// <summary>
        /// Layers whose colliders only stop the element from above: obstacleDetection and the slope
        /// checks test them with an above-platform projection, and followGround never lets their
        /// steep walls block.
        /// </summary>
        public LayerMask OneWayPlatformLayers;

        /// <summary>
        /// Raised when walking off an edge turns into an airborne continuation, so that Move zeroes
        /// the vertical velocity at its end; cleared at the start of every Move.
        /// </summary>
        private bool	m_clearVerticalVelocity;
        /// <summary>
        /// Facing seen on the previous Move; the will-fall-forward check for a still, grounded
        /// element only reruns when the current facing differs from it.
        /// </summary>
        private Vector2	m_previousForwardDirection;
        /// <summary>
        /// Union of PlatformLayers and OneWayPlatformLayers, built in Initialize; before that it is
        /// an empty mask and queries using it match no layer.
        /// </summary>
        private LayerMask	m_allLayers;

        /// <summary>
        /// Number of breakable platforms recorded by obstacleDetection during the current detection
        /// call; detection resets it before its overlap query and reads it after scanning every
        /// collider.
        /// </summary>
        private int m_instantBreakingPlatformCount = 0;
        /// <summary>
        /// Distances of the recorded breakable platforms, index-matched with
        /// m_instantBreakingPlatforms. Both arrays are created on the first record and hold at most
        /// maxBreakingPlatformCount entries; platforms beyond that are not recorded.
        /// </summary>
        private float[] m_instantBreakingPlatformDistances;
        /// <summary>
        /// Breakable platforms met during one detection call; detection breaks only those closer
        /// than the nearest regular hit.
        /// </summary>
        private AbstractInstantBreakingPlatform[] m_instantBreakingPlatforms;
        /// <summary>
        /// Capacity of the breakable-platform records and of m_collisionResults, so every overlap
        /// query in this class hands back at most five colliders.
        /// </summary>
        private const int maxBreakingPlatformCount = 5;

        /// <summary>
        /// Single result buffer reused by every Physics2D.OverlapAreaNonAlloc call in this class;
        /// it is dropped in OnDestroy.
        /// </summary>
        private Collider2D[]	m_collisionResults = new Collider2D[maxBreakingPlatformCount];
        /// <summary>
        /// Starts as down and is replaced in Initialize by the gravity in effect at that moment.
        /// </summary>
        private Vector2		m_defaultGravityDirection = Vector2.down;
        /// <summary>
        /// Up to two candidate ground hits for the segment being tested in
        /// followGroundFindStartSegment, one per probe, index-matched with
        /// m_followGroundIntersectionStartPoint.
        /// </summary>
        private Vector2[] m_followGroundIntersection = new Vector2[2];
        /// <summary>
        /// Probe point each candidate in m_followGroundIntersection was measured from; both arrays
        /// are scratch space refilled for every segment.
        /// </summary>
        private Vector2[] m_followGroundIntersectionStartPoint = new Vector2[2];

        public override AbstractGravityBehaviour.EGravityBehaviourType BehaviourType
		{
			get
			{
				return EGravityBehaviourType.Normal;
			}
		}

		/// <summary>
		/// Returns the gravity captured at Initialize, or down if Initialize has not run.
		/// </summary>
		public override Vector2 DefaultGravityDirection
		{
			get
			{
				return m_defaultGravityDirection;
			}
		}

		/// <summary>
		/// Drops the shared overlap buffer once the base teardown has run.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			m_collisionResults = null;
		}

		/// <summary>
		/// Builds the perpendicular as (|g.y|, g.x): gravity (0,-1) and (0,1) both give (1,0),
		/// gravity (1,0) gives (0,1) and (-1,0) gives (0,-1). With vertical gravity the
		/// perpendicular is therefore always +x, and Move signs the horizontal velocity against it.
		/// </summary>
		protected override void updateGravityPerpendicularDirection()
		{
			GravityPerpendicularDirection = new Vector2( Mathf.Abs( GravityDirection.y ) , GravityDirection.x );
		}

		/// <summary>
		/// Runs the base set-up first, then records the gravity it left as the default and builds
		/// the combined layer mask that overlap queries use when one-way platforms are included.
		/// </summary>
		public override void Initialize( IGroundedGameElement pTarget )
		{
			base.Initialize( pTarget );

			// Read after base.Initialize, so whatever gravity the base set-up chooses becomes the
			// default.
			m_defaultGravityDirection = GravityDirection;
			m_allLayers =  PlatformLayers | OneWayPlatformLayers;
		}

        /// <summary>
        /// Applies one step of movement in local terms: y runs along the gravity axis, negative
        /// meaning with gravity, and x runs across it. The step is resolved against colliders,
        /// added to Target.Position and then turned into local velocity, either from the real
        /// vertical displacement or by integrating gravity;
        /// computeVerticalVelocityWithRealDisplacement picks between them and the override pair
        /// replaces Gravity for this step only.
        /// </summary>
        public override void Move(Vector2 localDeltaMovement , float deltaTime , bool computeVerticalVelocityWithRealDisplacement = false ,
                                    bool overrideGravityValue  = false , float overridedGravityValue = 0)
        {
            // Collision flags describe this step only; followGround, horizontalDetection,
            // verticalDetection and detection raise them again as they find contacts.
            m_clearVerticalVelocity = false;
            CollisionAbove = false;
            CollisionForward = false;
            CollisionBackward = false;

            // An element standing on tangible ground never pushes into it: any downward local y is
            // dropped here, and contact with the surface is kept by followGround rewriting the
            // vertical part instead.
            if(Target.IsGrounded && !Target.IntangibleGround && localDeltaMovement.y < 0)
                localDeltaMovement.y = 0f;

            // Produces the two world parts the collision code works with: the part across gravity,
            // treated as horizontal, and the part along gravity, treated as vertical.
            ComputeWorldDeltaMovement( localDeltaMovement , out Vector2 worldHorizontalDeltaMovement , out Vector2 worldVerticalDeltaMovement );

            // With both detections off the world parts are applied unchanged and pass through any
            // collider.
            if(HorizontalDetection || VerticalDetection)
                collisionDetection( localDeltaMovement , ref worldHorizontalDeltaMovement , ref worldVerticalDeltaMovement );

            Vector3 positionBeforeMovement = Target.Position;
            // Sum of both parts after resolution; the position moves by it in a single step.
            Vector3 worldDeltaMovement = worldHorizontalDeltaMovement + worldVerticalDeltaMovement;

            Target.Position += worldDeltaMovement;

            // A zero deltaTime leaves velocity untouched, which lets PushedByGround move the
            // element without changing its speed. The horizontal velocity always comes from the
            // resolved displacement, positive when it lies within 90 degrees of
            // GravityPerpendicularDirection; a requested 0.1 cut to 0.02 by a wall over 0.02
            // seconds gives 1, not 5.
            if(deltaTime != 0)
            {
                //compute vertical velocity and he local vertical one
                if(computeVerticalVelocityWithRealDisplacement)
                {
                    // Real-displacement mode takes the sign from direction: a vertical part within
                    // 90 degrees of gravity is a fall and gives negative local y, so moving 0.2
                    // along gravity in 0.1 seconds gives -2 and the same move against gravity
                    // gives 2.
                    if(Vector2.Angle( worldVerticalDeltaMovement , GravityDirection ) <= 90f)
                        m_localVelocity.y = -worldVerticalDeltaMovement.magnitude / deltaTime;
                    else
                        m_localVelocity.y = worldVerticalDeltaMovement.magnitude / deltaTime;
                }
                else
                {
                    // Otherwise gravity is integrated as v.y = v.y - g * dt: with g 20, dt 0.02
                    // and v.y 1 the new v.y is 0.6.
                    float gravityValue = ((overrideGravityValue) ? overridedGravityValue : Gravity);
                    m_localVelocity.y = -gravityValue * deltaTime + m_localVelocity.y;
                }
                
                //compute horizontal velocity and the local horizontal one
                if(Vector2.Angle( worldHorizontalDeltaMovement , GravityPerpendicularDirection ) <= 90f)
					m_localVelocity.x = worldHorizontalDeltaMovement.magnitude / deltaTime;
				else
					m_localVelocity.x = -worldHorizontalDeltaMovement.magnitude / deltaTime;

			}

            //update willfall forward information
            if(worldHorizontalDeltaMovement == Vector2.zero && Target.IsGrounded && !Target.IntangibleGround && WillFallForward)
            {
                // Reached only when nothing moved across gravity, the element stands on tangible
                // ground and will-fall-forward is raised, and it then runs only if facing changed
                // since the last Move. Turning round on a ledge may point the element back over
                // solid ground, so the flag is recomputed from the ground collider under the feet.
                if(m_previousForwardDirection != Target.ForwardDirection)
                {
                    // Bounds are read after the position update above, so the probes describe
                    // where the element now stands.
                    Bounds cBounds = PositionCollider.bounds;
                    Vector2 colliderCenter = cBounds.center;

                    Vector2 detectGroundFront , detectGroundBack;

                    // With vertical gravity the probes sit on the gravity-side face, 0.01 inside
                    // each end and ordered by facing; a box centred at (0,0) with extents (0.5,1),
                    // gravity down and facing +x gets a front probe at (0.49,-1) and a back probe
                    // at (-0.49,-1).
                    if(GravityDirection.y != 0)
                    {
                        float horizontalDeltaPosition = (cBounds.extents.x - 0.01f) * Target.ForwardDirection.x;
                        float verticalDeltaPosition = cBounds.extents.y * Mathf.Sign( GravityDirection.y );
                        detectGroundFront = new Vector2( colliderCenter.x + horizontalDeltaPosition , colliderCenter.y + verticalDeltaPosition );
                        detectGroundBack = new Vector2( colliderCenter.x - horizontalDeltaPosition , colliderCenter.y + verticalDeltaPosition );
                    }
                    else
                    {
                        // With sideways gravity the probes sit on the gravity-side x face, spread
                        // along y in the facing direction with the same 0.01 inset.
                        float horizontalDeltaPosition = cBounds.extents.x * Mathf.Sign( GravityDirection.x );
                        float verticalDeltaPosition = (cBounds.extents.y - 0.01f) * Target.ForwardDirection.y;
                        detectGroundFront = new Vector2( colliderCenter.x + horizontalDeltaPosition , colliderCenter.y + verticalDeltaPosition );
                        detectGroundBack = new Vector2( colliderCenter.x + horizontalDeltaPosition , colliderCenter.y - verticalDeltaPosition );
                    }

                    // Pooled path storage filled from the current ground collider; it goes back to
                    // the pool once the check is done.
                    ColliderUtils.ColliderPaths collisionPaths = ColliderUtils.GetColliderPathsInstance();
                    ColliderUtils.GetColliderPaths( Target.GroundCollider , 
                                                    ref collisionPaths , 
                                                    out bool closedCollision );
                    
                    // Best-so-far state shared by reference across every path of the ground
                    // collider; followGroundFindStartSegment only overwrites it with a nearer hit
                    // lying at or along gravity from its probe.
                    bool foundClosestPoint = false;
                    float dir1ClosestPointSqrDistance = float.PositiveInfinity;
                    float dir1ClosestPointSlope = 0;
                    Vector2 dir1ClosestPoint = Vector2.zero;
                    Vector2 dir1ClosestPointSlopeGravityDirection = Vector2.zero;
                    int dir1ClosestPointSegmentStartIndex = 0;
                    int dir1ClosestPointSegmentEndIndex = 0;

                    // Index of the path that last improved the shared best; a path returns true
                    // only when it beat the distance carried in, so the final value names the path
                    // with the nearest hit.
                    int stoppingPointPathIndex = 0;

                    for (int i = 0; i < collisionPaths.Count; i++) 
                    {
                        if( followGroundFindStartSegment( collisionPaths.GetPath( i ) , closedCollision , detectGroundFront , 
                                                            detectGroundBack , Target.ForwardDirection , GravityPerpendicularDirection , 
                                                            ref foundClosestPoint , ref dir1ClosestPoint , ref dir1ClosestPointSqrDistance , 
                                                            ref dir1ClosestPointSlope , ref dir1ClosestPointSlopeGravityDirection , 
                                                            ref dir1ClosestPointSegmentStartIndex , ref dir1ClosestPointSegmentEndIndex ) )
                        {
                            stoppingPointPathIndex = i;
                        }
                    }

                    //update willFallForward variable
                    if(foundClosestPoint)
                    {
                        // The end point of the winning segment, ordered along facing, is projected
                        // onto the probe line; if that projection lies behind the front probe
                        // relative to facing, the ground ends before the front foot and the
                        // element will fall forward. Example: front probe at x 0.49, segment end
                        // at x 0.3 and facing +x give a delta of -0.19, a negative dot product and
                        // the flag raised. When no segment qualifies at all, the flag is simply
                        // raised.
                        List<Vector2> stoppingPointPath = collisionPaths.GetPath( stoppingPointPathIndex );
                        
                        Vector2 stoppingPoint = 
                            (Vector2)Pankapu.Helper.Math.GetClosestPointOnLine( (Vector3)detectGroundBack , (Vector3)detectGroundFront , 
                                                                                (Vector3)stoppingPointPath[ dir1ClosestPointSegmentEndIndex ] , 
                                                                                false );
						Vector2 stoppingPointDelta = stoppingPoint - detectGroundFront;
                        Vector2 stoppingPointDeltaDirection = stoppingPointDelta.normalized;
                        m_willfallForward = Vector2.Dot( stoppingPointDeltaDirection , Target.ForwardDirection ) < 0;
					}
					else
						m_willfallForward = true;

                    // The pooled paths are handed back whether or not a segment was found.
                    ColliderUtils.FreeColliderPathsInstance( collisionPaths );
                }
            }
            // Stored on every Move, so the check above always compares against the facing of the
            // immediately preceding step.
            m_previousForwardDirection = Target.ForwardDirection;

            // Vertical velocity is dropped when standing on tangible ground, when an edge turned
            // into an airborne continuation this step, or when the head hit something, so a jump
            // that meets a ceiling stops rising at once.
            if((Target.IsGrounded && !Target.IntangibleGround) || m_clearVerticalVelocity || CollisionAbove)
                m_localVelocity.y = 0;
        }
        
        /// <summary>
        /// Orders the two axis checks: the larger of the horizontal and vertical parts is resolved
        /// first and the other afterwards. The second check is skipped when the first one already
        /// rewrote the other part, since that rewrite came from following a surface and resolving
        /// it again would apply it twice. Both parts are updated in place for Move.
        /// </summary>
        private void collisionDetection( Vector2 localDeltaMovement , ref Vector2 horizontalDeltaMovement , ref Vector2 verticalDeltaMovement )
        {
            // Bounds are read before any movement, so every check starts from the current
            // position. A step with positive local y while grounded first clears the ground, so
            // the rest of this method treats the element as airborne and the jump is not glued
            // back onto the surface.
            Bounds cBounds = PositionCollider.bounds;
            Vector2 centerOfCollider = cBounds.center;

            //if we are moving upward, we no longer stick to the ground
            if(localDeltaMovement.y > 0 && Target.IsGrounded)
                Target.ClearGround();

            //normalize result if minimum
            if(horizontalDeltaMovement.normalized.sqrMagnitude == 0)
                horizontalDeltaMovement = Vector2.zero;
            // Unity's normalized yields zero for vectors too short to normalize, so parts below
            // that threshold are snapped to exactly zero and the checks below treat them as no
            // movement.
            if(verticalDeltaMovement.normalized.sqrMagnitude == 0)
                verticalDeltaMovement = Vector2.zero;

            //check somes collisions
            if(horizontalDeltaMovement.sqrMagnitude > verticalDeltaMovement.sqrMagnitude)
            {
                // Horizontal-dominant branch, taken for example with horizontal (0.3,0) against
                // vertical (0,-0.1); an exact tie goes to the vertical-first branch instead.
                bool checkVerticalCollisionsAfterward = true;

                //check horizontal collision
                if(horizontalDeltaMovement != Vector2.zero)
                {
                    // Copy kept to learn whether the horizontal check altered the vertical part;
                    // Vector2 compares by value.
                    Vector2 oldVerticalDeltaMovement = verticalDeltaMovement;

                    // On tangible ground the movement follows the ground path, and followGround
                    // may set the vertical part to keep the feet on slopes; otherwise a plain
                    // airborne sweep runs as the first detection of the step.
                    if(Target.IsGrounded && !Target.IntangibleGround)
                        followGround( centerOfCollider , cBounds , Target.Ground , Target.GroundCollider , 
                                        ref horizontalDeltaMovement , ref verticalDeltaMovement  );
                    else
                        horizontalDetection(    centerOfCollider , cBounds , ref horizontalDeltaMovement , ref verticalDeltaMovement , 
                                                false , true , out Collider2D nil , out float nil2 , out Vector2 nil3  );

                    // The vertical check afterwards runs only while airborne, with a non-zero
                    // vertical part that the horizontal check left untouched. That sweep starts
                    // from the centre already moved by the horizontal result and is not the first
                    // detection of the step, so detection replaces the perpendicular part on any
                    // correction it finds.
                    checkVerticalCollisionsAfterward = oldVerticalDeltaMovement == verticalDeltaMovement;
                }

                //check vertical collision afterward
                if(checkVerticalCollisionsAfterward && !Target.IsGrounded && verticalDeltaMovement != Vector2.zero)
                    verticalDetection(  centerOfCollider , cBounds , ref verticalDeltaMovement , ref horizontalDeltaMovement , 
										true , false , out Collider2D nil , out float nil2 , out Vector2 nil3  );

            }
            else
            {
                // Vertical-dominant branch, also taken on a tie; if the element is still airborne
                // afterwards, its horizontal sweep starts from the centre moved by the vertical
                // result.
                bool checkHorizontalCollisionsAfterward = true;

                //vertical collision detection
                if(!Target.IsGrounded && verticalDeltaMovement != Vector2.zero)
                {
                    // Copy used to see whether a landing or a slide already rewrote the horizontal
                    // part.
                    Vector2 oldHorizontalDeltaMovement = horizontalDeltaMovement;

                    // Only an airborne element sweeps vertically here, because a grounded one had
                    // its downward part zeroed in Move. A landing sets the ground inside
                    // verticalDetection, so the horizontal check below can already switch to
                    // followGround.
                    verticalDetection(  centerOfCollider , cBounds , ref verticalDeltaMovement , ref horizontalDeltaMovement , 
										false , true , out Collider2D nil , out float nil2 , out Vector2 nil3  );

                    checkHorizontalCollisionsAfterward = oldHorizontalDeltaMovement == horizontalDeltaMovement;
                }

                //check horizontal detection aftewarnd
                if(checkHorizontalCollisionsAfterward && horizontalDeltaMovement != Vector2.zero)
                {
                    //use diferente horizontal detection method
                    if(Target.IsGrounded && !Target.IntangibleGround)
                    {
                        // Ground following starts from the centre already moved by the vertical
                        // part, for example just after landing, and its vertical correction is
                        // added on top so the landing movement is kept rather than replaced.
                        Vector2 verticalAdjustment = Vector2.zero;
						followGround(   centerOfCollider + verticalDeltaMovement , cBounds , 
                                        Target.Ground , Target.GroundCollider , 
                                        ref horizontalDeltaMovement , ref verticalAdjustment );

						verticalDeltaMovement += verticalAdjustment;
                    }
                    else
                        horizontalDetection(    centerOfCollider , cBounds , ref horizontalDeltaMovement , ref verticalDeltaMovement , 
                                                true , false , out Collider2D nil , out float nil2 , out Vector2 nil3  );
                }
            }
        }

        /// <summary>
        /// Moves the element along the path of the ground it stands on. It finds the segment under
        /// the probes, then walks the path in the movement direction: walkable segments set the
        /// vertical part so the probes stay on them, the first of them also check the swept area
        /// for obstacles or new ground, a steep rising segment cuts the horizontal part, and a drop
        /// or an open path end goes to followGroundCheckFall. A fall may snap onto ground within
        /// GroundSnap or continue airborne; new ground and snapping both call followGround again
        /// for the rest.
        /// </summary>
        private void followGround(  Vector2 centerOfCollider , Bounds positionColliderBounds , GameObject ground , 
                                    Collider2D groundCollider , ref Vector2 horizontalDeltaMovement , ref Vector2 verticalDeltaMovement )
        {
            //init
            m_willfallForward = false;
            // Unit movement direction. Will-fall-forward has just been lowered, because within
            // this walk only followGroundCheckFall raises it again.
            Vector2 dir = horizontalDeltaMovement.normalized;

            //retrieve side detection
            Vector2 detectGroundFront;
            Vector2 detectGroundBack;
            Vector2 positionColliderCollisionHeadPosition;
            Vector2 positionColliderCollisionBackHeadPosition;
            Vector2 positionColliderCollisionFrontFootPosition;
            Vector2 positionColliderCollisionBackFootPosition;
            Vector2 positionColliderCollisionFootPosition = Vector2.zero;
            float positionColliderWidth;
            float positionColliderMidWidth;
            float positionColliderHeight;
            float positionColliderMidHeight;

            // Probe layout for vertical gravity, traced for a box centred at (0,0) with extents
            // (0.5,1), gravity down and movement +x: detectGroundFront (0.49,-1), detectGroundBack
            // (-0.49,-1), positionColliderCollisionHeadPosition (0.49,0),
            // positionColliderCollisionBackHeadPosition (-0.49,0),
            // positionColliderCollisionFrontFootPosition (0.5,-0.99),
            // positionColliderCollisionBackFootPosition (0.5,0.99) and
            // positionColliderCollisionFootPosition (0.5,-1). The last three lie on the leading
            // face, which the obstacle checks measure from.
            if(GravityDirection.y != 0)
            {
                float horizontalDeltaPosition = Mathf.Sign( horizontalDeltaMovement.x );
                float verticalDeltaPosition = centerOfCollider.y + positionColliderBounds.extents.y * GravityDirection.y;
                detectGroundFront = new Vector2( centerOfCollider.x + (positionColliderBounds.extents.x - 0.01f) * horizontalDeltaPosition , verticalDeltaPosition );
                detectGroundBack = new Vector2( centerOfCollider.x - (positionColliderBounds.extents.x - 0.01f) * horizontalDeltaPosition , verticalDeltaPosition );
                positionColliderCollisionHeadPosition = new Vector2( detectGroundFront.x , centerOfCollider.y );
                positionColliderCollisionBackHeadPosition = new Vector2( detectGroundBack.x , centerOfCollider.y );
                positionColliderCollisionFrontFootPosition = new Vector2( centerOfCollider.x + positionColliderBounds.extents.x * horizontalDeltaPosition , centerOfCollider.y + (positionColliderBounds.extents.y - 0.01f) * Mathf.Sign( GravityDirection.y ) );
                positionColliderCollisionBackFootPosition = new Vector2( centerOfCollider.x + positionColliderBounds.extents.x * horizontalDeltaPosition , centerOfCollider.y - (positionColliderBounds.extents.y - 0.01f) * Mathf.Sign( GravityDirection.y ) );
                positionColliderCollisionFootPosition = new Vector2( centerOfCollider.x + positionColliderBounds.extents.x * horizontalDeltaPosition , centerOfCollider.y + positionColliderBounds.extents.y * Mathf.Sign( GravityDirection.y ) );

                // Width is measured along the movement axis and height along gravity; the
                // sideways-gravity branch swaps which bound supplies which.
                positionColliderWidth = positionColliderBounds.size.x;
                positionColliderMidWidth = positionColliderBounds.extents.x;
                positionColliderHeight = positionColliderBounds.size.y;
                positionColliderMidHeight = positionColliderBounds.extents.y;
            }
            else
            {
                // Sideways gravity: the same layout with the x and y roles exchanged, the probes
                // on the gravity-side x face and spread along y in the movement direction.
                float verticalDeltaPosition = Mathf.Sign( horizontalDeltaMovement.y );
                float horizontalDeltaPosition = centerOfCollider.x + positionColliderBounds.extents.x * GravityDirection.x;
                detectGroundFront = new Vector2( horizontalDeltaPosition , centerOfCollider.y + (positionColliderBounds.extents.y - 0.01f) * verticalDeltaPosition );
                detectGroundBack = new Vector2( horizontalDeltaPosition , centerOfCollider.y - (positionColliderBounds.extents.y - 0.01f) * verticalDeltaPosition );
                positionColliderCollisionHeadPosition = new Vector2( centerOfCollider.x , detectGroundFront.y );
                positionColliderCollisionBackHeadPosition = new Vector2( centerOfCollider.x , detectGroundBack.y );
                positionColliderCollisionFrontFootPosition = new Vector2( centerOfCollider.x + (positionColliderBounds.extents.x - 0.01f) * Mathf.Sign( GravityDirection.x ) , centerOfCollider.y + positionColliderBounds.extents.y * verticalDeltaPosition );
                positionColliderCollisionBackFootPosition = new Vector2( centerOfCollider.x - (positionColliderBounds.extents.x - 0.01f) * Mathf.Sign( GravityDirection.x ) , centerOfCollider.y + positionColliderBounds.extents.y * verticalDeltaPosition );
                positionColliderCollisionFootPosition = new Vector2( centerOfCollider.x + positionColliderBounds.extents.x  * Mathf.Sign( GravityDirection.x ) , centerOfCollider.y + positionColliderBounds.extents.y * verticalDeltaPosition );

                positionColliderWidth = positionColliderBounds.size.y;
                positionColliderMidWidth = positionColliderBounds.extents.y;
                positionColliderHeight = positionColliderBounds.size.x;
                positionColliderMidHeight = positionColliderBounds.extents.x;
            }

            //retrieve vertical detection
            Vector2 distanceSideOffset = -0.01f * dir;
            // Leading-face points pulled back 0.01 against the movement, marking where the face
            // starts for the obstacle sweep.
            Vector2 detect01 = positionColliderCollisionFrontFootPosition + distanceSideOffset;
            Vector2 detect02 = positionColliderCollisionBackFootPosition + distanceSideOffset;
            // Leading-face points carried by the full horizontal movement.
            Vector2 detect01WithMovement = positionColliderCollisionFrontFootPosition + horizontalDeltaMovement;
            Vector2 detect02WithMovement = positionColliderCollisionBackFootPosition + horizontalDeltaMovement;

            Vector2 sideOffset = 0.02f * dir;
            // The moved leading-face points pushed a further 0.02, so the sweep reaches slightly
            // past the requested movement.
            Vector2 detect01WithMovementAndOffset = detect01WithMovement + sideOffset;
            Vector2 detect02WithMovementAndOffset = detect02WithMovement + sideOffset;
            // Ground probes after the horizontal movement, which the fall and obstacle checks use
            // as the target feet.
            Vector2 collisionLinePt1WithMovement = detectGroundFront + horizontalDeltaMovement;
            Vector2 collisionLinePt2WithMovement = detectGroundBack + horizontalDeltaMovement;

            // Pooled storage for the ground collider's paths, handed back at the end of the
            // method.
            ColliderUtils.ColliderPaths collisionPaths = ColliderUtils.GetColliderPathsInstance();
            ColliderUtils.GetColliderPaths( groundCollider , 
                                            ref collisionPaths , 
                                            out bool closedCollision );

            // Gravity turned by 90 degrees as (-g.y, g.x): gravity (0,-1) gives (1,0) and (0,1)
            // gives (-1,0). It is the ray direction followGroundFindStartSegment casts from the
            // head positions.
            Vector2 perpendicularGravityDirection = new Vector2( -GravityDirection.y , GravityDirection.x );
            // Best-so-far shared across all paths by reference and replaced only by a nearer hit
            // lying at or along gravity from its probe.
            bool foundClosestPoint = false;
            float closestPointSqrDistance = float.PositiveInfinity;
            float closestPointSlope = 0;
            Vector2 closestPoint = Vector2.zero;
            Vector2 closestPointSlopeGravityDirection = Vector2.zero;
            // Indices of the start segment, ordered so that going from the first to the second
            // follows the movement direction.
            int backFootPerpendicularDirectionIndex = 0;
            int endIntersectionPointIndex = 0;
            // Path holding the best start segment; it stays 0 when no path qualifies, in which
            // case foundClosestPoint stays false and the ground is cleared.
            int pathIndex = 0;

            for (int i = 0; i < collisionPaths.Count; i++) 
            {
                if( followGroundFindStartSegment(   collisionPaths.GetPath( i ) , closedCollision , 
                                                    positionColliderCollisionHeadPosition , positionColliderCollisionBackHeadPosition , 
                                                    dir , perpendicularGravityDirection , 
                                                    ref foundClosestPoint , ref closestPoint , ref closestPointSqrDistance , ref closestPointSlope ,
                                                    ref closestPointSlopeGravityDirection , ref backFootPerpendicularDirectionIndex , ref endIntersectionPointIndex ) )
                {
                    pathIndex = i;
                }
            }

            //if we start a valid segment to follow the ground
            if(foundClosestPoint)
            {
                // The walk below stays on this one path; other paths of the ground collider are
                // not visited.
                List<Vector2> currentPath = collisionPaths.GetPath( pathIndex );

                // Step through the path, +1 or -1. On a closed path the segment across the wrap
                // has indices far apart and its sign is flipped: with 6 points, start 5 and end 0
                // give -5, which becomes +1, while start 0 and end 5 give 5, which becomes -1.
                int pathStep = endIntersectionPointIndex - backFootPerpendicularDirectionIndex;

				if( closedCollision )
				{
					if(pathStep < -1)
						pathStep = 1;
					else if(pathStep > 1)
						pathStep = -1;
				}

                // The walk slides a window of two indices along the path by pathStep, starting
                // from the start segment.
                int planeDirectionStartPointIndex = backFootPerpendicularDirectionIndex;
                int planeDirectionEndPointIndex = endIntersectionPointIndex;
                // Last walkable segment visited; the steep-segment case builds its stop point from
                // it.
                Vector2 segmentStartPoint = currentPath[ backFootPerpendicularDirectionIndex ];
                Vector2 segmentEndPoint = currentPath[ endIntersectionPointIndex ];
                // Slope data published to the target when the walk ends without a fall; starts as
                // the start segment's values.
                float slope = closestPointSlope;
                Vector2 slopeDirection = closestPointSlopeGravityDirection;
                // True while walkable segments still lie under the movement; once the moved front
                // probe stops short of a segment's end, later segments no longer adjust the
                // movement.
                bool firstCollisionDetection = true;
                // Raised by followGroundCheckFall when the movement carries the element past an
                // edge; fallPoint then holds that edge.
                bool goingDownSlope = false;
                Vector2 fallPoint = Vector2.zero;

                // Visits every segment at most once: Count segments on a closed path, Count - 1 on
                // an open one.
                int maxTries = closedCollision ? currentPath.Count : currentPath.Count-1;

                for( int i=0 ; i < maxTries ; i++ )
                {
                    Vector2 pt01 = currentPath[ planeDirectionStartPointIndex ];
                    Vector2 pt02 = currentPath[ planeDirectionEndPointIndex ];

                    // Repeated points form no segment and are skipped, but the window still
                    // advances.
                    if(pt01 != pt02)
                    {
                        Vector2 segmentDelta = pt02 - pt01;

                        //compute slope angle
                        float currentSlopeAngle = Pankapu.Helper.Math.AngleBetweenLine( GravityPerpendicularDirection , segmentDelta );

                        // Walkable segments keep the feet on the path; the first segment steeper
                        // than SlopeLimit ends the walk, either as a drop or as a wall.
                        if( !checkIfAngleIsObstacle( false , currentSlopeAngle ) )
                        {
                            //should run once 
                            if(firstCollisionDetection)
                            {
                                // The sign of the segment along gravity tells downhill from uphill
                                // and picks the probe that touches first.
                                Vector2 adjustedSegmentDirection = segmentDelta.normalized;
                                float dotAdjustedSegmentWithGravityDir = Vector2.Dot( adjustedSegmentDirection , GravityDirection );

                                // Only walkable segments still under the movement check other
                                // colliders in the swept area. A climbable edge found there moves
                                // the element onto that ground by recursing into followGround and
                                // is reported, so the walk ends at once with the movement already
                                // computed. A blocking obstacle instead shortens
                                // horizontalDeltaMovement, and the steps below use the shortened
                                // value.
                                followGroundObstacleDetection(  centerOfCollider , positionColliderBounds , 
                                                                positionColliderMidWidth , positionColliderWidth , 
                                                                positionColliderMidHeight , positionColliderHeight , 
                                                                pt01 , pt02 ,
                                                                segmentDelta , adjustedSegmentDirection ,
                                                                detectGroundBack , detectGroundFront , 
                                                                collisionLinePt2WithMovement , collisionLinePt1WithMovement ,
                                                                positionColliderCollisionFrontFootPosition , detect01 , detect01WithMovementAndOffset ,
                                                                positionColliderCollisionBackFootPosition , detect02 , detect02WithMovementAndOffset ,
                                                                positionColliderCollisionFootPosition , dir , 
                                                                ref horizontalDeltaMovement , ref verticalDeltaMovement , 
                                                                out bool destroyColliderAndStopMovement  );

                                if(destroyColliderAndStopMovement)
                                    return;

                                // Probes moved by the horizontal movement, possibly already
                                // shortened by an obstacle.
                                Vector2 detect02WithHorMov = detectGroundBack + horizontalDeltaMovement;
								Vector2 detect01WithHorMov = detectGroundFront + horizontalDeltaMovement;

								//main collision point to detect
								Vector2 measurePoint = dotAdjustedSegmentWithGravityDir > 0 ? detect02WithHorMov : detect01WithHorMov;
								
								// Downhill, where the segment heads along gravity, the back probe
								// meets the surface first; uphill the front one does. The chosen
								// probe is dropped along gravity onto the segment's line.
								Vector2 projectedIntersectionPoint;
								Pankapu.Helper.Math.LinesIntersection( pt01 , pt02 , 
																		measurePoint , measurePoint + GravityDirection , 
																		false , out projectedIntersectionPoint );

                                // The dropped point is kept on the segment: if it lies behind pt01
                                // relative to the movement it becomes pt01, and past the segment's
                                // length it becomes pt02.
                                Vector2 deltaProjectedFromSegment = projectedIntersectionPoint - pt01;
                                Vector2 directionDeltaFromSegment = deltaProjectedFromSegment.normalized;

                                //greater than 90 degres, just use the first point
                                if(Vector2.Dot( directionDeltaFromSegment , dir ) < 0)
                                    projectedIntersectionPoint = pt01;
                                //lower than 90 degres and distance greater than given line, update
								else if(deltaProjectedFromSegment.sqrMagnitude > segmentDelta.sqrMagnitude)
                                    projectedIntersectionPoint = pt02;

                                //project the given intersection point to the line gravity aligned with the measure points as offset, get the distance to the perpendicular line
                                Vector2 closestPointOnLinePt0102 = Pankapu.Helper.Math.GetClosestPointOnLineV2( detectGroundFront ,
                                                                                                                detectGroundBack , 
                                                                                                                projectedIntersectionPoint ,
                                                                                                                false );

                                // Offset from the unmoved probe line to the kept point, which is
                                // the vertical movement needed to keep the probes on the surface.
                                Vector2 deltaFromClostestPointOnLine01012WithInterOfffset = projectedIntersectionPoint - closestPointOnLinePt0102;

                                //validate line
                                Vector2 intersectionPoint;
                                // Whether pt01 projects within the span of the moved probes.
                                bool pointOnSegment = Pankapu.Helper.Math.GetClosestPointOnSegment( detect02WithHorMov , detect01WithHorMov , 
                                                                                                    pt01 , out intersectionPoint );

                                //the vertical distance is pretty small (less than min distance) update
                                if(!pointOnSegment || 
                                  (Vector2.Dot( deltaFromClostestPointOnLine01012WithInterOfffset.normalized , GravityDirection ) < 0 && deltaFromClostestPointOnLine01012WithInterOfffset.sqrMagnitude > verticalDeltaMovement.sqrMagnitude ) )
                                {
                                    // The offset replaces the vertical part when pt01 is not under
                                    // the moved probes, or when the offset points against gravity
                                    // and is longer than the current vertical part; walking onto a
                                    // rise of 0.1 with a zero vertical part yields a 0.1 lift.
                                    verticalDeltaMovement = deltaFromClostestPointOnLine01012WithInterOfffset;
                                }

                                //update hit position as new segment for next iteration of the loop
                                //check if we should stop
								Vector2 deltaPointOnLine01012 = detectGroundFront + horizontalDeltaMovement - pt02;
								// If the moved front probe has not passed pt02 along the movement,
								// the movement ends on this segment and the later segments do not
								// adjust it.
								Vector2 directionDeltaPointOnLine01012 = deltaPointOnLine01012.normalized;

								if( Vector2.Dot( directionDeltaPointOnLine01012 , dir ) <= 0 )
									firstCollisionDetection = false;

								// Remembered so the steep-segment case can build its stop point
								// from the last walkable segment.
								segmentStartPoint = pt01;
                                segmentEndPoint = pt02;
                                slope = currentSlopeAngle;
                                // Downhill direction of the segment, always turned to point along
                                // gravity.
                                slopeDirection = Vector2.Dot( adjustedSegmentDirection , GravityDirection ) > 0 ? adjustedSegmentDirection : -adjustedSegmentDirection;
                            }
                        }
                        //goind down slope or trought a platform
                        else
                        {
                            // Steep segment: a drop if it heads along gravity, a wall otherwise.
                            // Either way the walk stops after handling it.
                            Vector2 adjustedSegmentDirection = segmentDelta.normalized;
                            Vector2 intersectionPoint;

                            //free fall
                            if( Vector2.Dot(adjustedSegmentDirection , GravityDirection ) > 0 )
                            {
                                // A drop: its top point pt01 is the edge, and
                                // followGroundCheckFall decides whether the movement carries the
                                // element past it.
                                intersectionPoint = pt01;
								followGroundCheckFall(  detectGroundBack , detectGroundFront , collisionLinePt1WithMovement , collisionLinePt2WithMovement , 
                                                        intersectionPoint , ref horizontalDeltaMovement , dir , out m_willfallForward , 
                                                        out goingDownSlope , ref fallPoint );
                            }
                            //aligned with segment
							else
                            {
								// Whether the last walkable segment was level or heading along
								// gravity; this picks how the stop point on the wall is built.
								bool aligned = Vector2.Dot( (segmentEndPoint - segmentStartPoint).normalized , GravityDirection ) >= 0;
                                // Point on the wall's line where the collider's leading side
                                // stops, built from the last walkable segment shifted by the
                                // collider's height or width depending on the slope and on which
                                // way the wall runs relative to the movement.
                                Vector2 fallPointUpdated;

                                //no offset, align the back foot over the segment point
                                if(!aligned)
                                {
                                    //plus aligned, just fall
                                    if(Vector2.Dot( adjustedSegmentDirection , dir ) > 0)
                                        fallPointUpdated = pt01;
                                    //otherwise, get the lines intersection with the line plus gravity from segment start point to gravity from back foot point
                                    else
                                    {
                                        // Rising ground meeting a wall that leans back against the
                                        // movement: the last walkable segment is lifted by the
                                        // collider height against gravity and intersected with the
                                        // wall's line.
                                        Vector2 gravityOffset = -GravityDirection * positionColliderHeight;
                                        Pankapu.Helper.Math.LinesIntersection(  segmentStartPoint + gravityOffset , segmentEndPoint + gravityOffset ,
                                                                                pt01 , pt02 , false , out fallPointUpdated );
                                    }
                                }
                                //aligned with an offset
                                else
                                {
                                    //plus aligned, lines intersection between segment start point plus gravity to back foot point plus dir
                                    if(Vector2.Dot( adjustedSegmentDirection , dir ) > 0)
                                    {
                                        // Descending ground meeting a wall that runs along the
                                        // movement: the last walkable segment is shifted forward
                                        // by the collider width before being intersected with the
                                        // wall's line.
                                        Vector2 dirOffset = dir * positionColliderWidth;
                                        Pankapu.Helper.Math.LinesIntersection(  segmentStartPoint + dirOffset , segmentEndPoint + dirOffset ,
                                                                                pt01 , pt02 , false, out fallPointUpdated );
                                    }
                                    //minus aligned, lines intersection between segment start point plus gravity and segment moved back by the collider width
                                    else
                                    {
                                        // Descending ground meeting a wall that runs against the
                                        // movement: the segment is lifted by the height, the wall
                                        // pulled back by the width, and the width shift is undone
                                        // on the intersection.
                                        Vector2 dirOffset = -dir * positionColliderWidth;
                                        Vector2 gravityOffset = -GravityDirection * positionColliderHeight;
                                        Pankapu.Helper.Math.LinesIntersection(  segmentStartPoint + gravityOffset , segmentEndPoint + gravityOffset ,
                                                                                pt01 + dirOffset , pt02 + dirOffset , false , out fallPointUpdated );
                                        fallPointUpdated = fallPointUpdated - dirOffset;
                                    }
                                }

                                // The stop point is projected onto the leading face line, so
                                // falldelta is the horizontal distance left before the face
                                // reaches it.
                                intersectionPoint = ((Vector2)Pankapu.Helper.Math.GetClosestPointOnLine( (Vector3)positionColliderCollisionFrontFootPosition , (Vector3)positionColliderCollisionBackFootPosition , (Vector3)fallPointUpdated , false ));

                                Vector2 falldelta = fallPointUpdated - intersectionPoint;
                                Vector2 adJustedFallDelta = falldelta.normalized;

                                //update delta movement, will fall or run on another platform
                                if( falldelta.sqrMagnitude < horizontalDeltaMovement.sqrMagnitude ||
                                    Vector2.Dot( adJustedFallDelta , dir ) < 0 )
                                {
                                    // The movement is cut to the wall when the wall is nearer than
                                    // the movement or lies behind the face, and the side hit is
                                    // recorded relative to facing.
                                    horizontalDeltaMovement = falldelta;

                                    float dotDeltaDirection = Vector2.Dot( dir , Target.ForwardDirection );
                                    CollisionForward = dotDeltaDirection > 0;
                                    CollisionBackward = dotDeltaDirection < 0;
                                }
                            }
                            // Only the first steep segment is handled; the walk never looks beyond
                            // it.
                            break;
                        }
                    }

                    // Window advance; on a closed path it wraps, on an open one running off the
                    // start ends the walk.
                    planeDirectionStartPointIndex += pathStep;
                    if(planeDirectionStartPointIndex == currentPath.Count)
                    {
                        if(!closedCollision)
                            break;
                        else
                            planeDirectionStartPointIndex = 0;
                    }

                    if(planeDirectionStartPointIndex < 0)
                    {
                        if(!closedCollision)
                            break;
                        else
                            planeDirectionStartPointIndex = currentPath.Count - 1;
                    }

                    // On an open path, running the end index off the last point means the ground
                    // ends at pt02, so followGroundCheckFall decides whether the element goes past
                    // that end.
                    planeDirectionEndPointIndex += pathStep;
                    if(planeDirectionEndPointIndex == currentPath.Count)
                    {
                        if(!closedCollision)
                        {
							followGroundCheckFall(  detectGroundBack , detectGroundFront , collisionLinePt1WithMovement , collisionLinePt2WithMovement , 
                                                    pt02 , ref horizontalDeltaMovement , dir , out m_willfallForward , 
                                                    out goingDownSlope , ref fallPoint );

                            break;
                        }
                        else
                            planeDirectionEndPointIndex = 0;
                    }

                    // Same open-end handling when walking toward index 0.
                    if(planeDirectionEndPointIndex < 0)
                    {
                        if(!closedCollision)
                        {
							followGroundCheckFall(  detectGroundBack , detectGroundFront , collisionLinePt1WithMovement , collisionLinePt2WithMovement , 
                                                    pt02 , ref horizontalDeltaMovement , dir , out m_willfallForward , 
                                                    out goingDownSlope , ref fallPoint );

                            break;
                        }
                        else
                            planeDirectionEndPointIndex = currentPath.Count - 1;
                    }
                }

                //Fall 
				//simulate a check horizontal
                if(goingDownSlope)
                {
					// After passing an edge, the collider centre is placed half its height above
					// the edge point against gravity and half its width past it: edge (2,0),
					// gravity down, half height 1, half width 0.5 and movement +x give (2.5,1).
					Vector2 adjustFallPointForColliderOverlap = dir * positionColliderMidWidth;
					Vector2 adjustedFallPoint = fallPoint - GravityDirection * positionColliderMidHeight + adjustFallPointForColliderOverlap;
					// Movement from the current centre to that placement, used to split the
					// requested movement into the part up to the edge and the overhang.
					Vector2 deltaMovementBetweenFallPointAndColliderCenter = adjustedFallPoint - centerOfCollider;

                    bool groundSnapped = false;
					// Probe of GroundSnap along gravity from the placement; a hit within it means
					// the ground continues close enough to stay on, so its distance is added to
					// the vertical part and the hit collider becomes the ground.
					Vector2 verticalAdjustment = GravityDirection * GroundSnap;
                    Vector2 verticalDeltaMovementAdjustment = Vector2.zero;

					//not fall, adjust only toward the ground
					if( doVerticalDetection( adjustedFallPoint , positionColliderBounds , ref verticalAdjustment , 
                                                ref verticalDeltaMovementAdjustment , false , false , 
                                                out bool goingUp , out Collider2D snapCollider , out float snapSlope , out Vector2 snapSlopeGravityDirection ) )
					{
                        // Remembered so the overhang below is followed on the snapped ground
                        // instead of being swept through the air.
                        groundSnapped = true;
						verticalDeltaMovement += verticalAdjustment;
                        Target.SetGround( snapCollider.gameObject , snapCollider , snapSlope , snapSlopeGravityDirection , false );
					}

                    // Only when the movement reaches past the placement is the rest resolved:
                    // through the air by horizontalDetection, which also clears vertical velocity,
                    // or along the snapped ground by followGround. A shorter movement keeps its
                    // value.
                    if(deltaMovementBetweenFallPointAndColliderCenter.sqrMagnitude < horizontalDeltaMovement.sqrMagnitude)
                    {
                        // Part of the movement left beyond the edge placement.
                        Vector2 detectionOverhangDistance = horizontalDeltaMovement - deltaMovementBetweenFallPointAndColliderCenter;
						Vector2 verticalDeltaMovementAdjustmentDetectionOverhang = Vector2.zero;

                        //falling, keep moving in the air
                        if(!groundSnapped)
                        {
                            horizontalDetection(    adjustedFallPoint , positionColliderBounds , ref detectionOverhangDistance , 
                                                    ref verticalDeltaMovementAdjustmentDetectionOverhang , false , false , 
                                                    out Collider2D nil , out float nil2 , out Vector2 nil3 );
                            m_clearVerticalVelocity = true;
                        }
						//not fall, follow the new ground
                        else
                        {
						    followGround(   adjustedFallPoint , positionColliderBounds , Target.Ground , Target.GroundCollider , 
										    ref detectionOverhangDistance , ref verticalDeltaMovementAdjustmentDetectionOverhang );
                        }

						// Total horizontal movement: up to the placement, then whatever part of
						// the overhang its check allowed.
						horizontalDeltaMovement = deltaMovementBetweenFallPointAndColliderCenter + detectionOverhangDistance;
                    }
                }
                else
                {
                    // No fall: the target takes the slope of the last walkable segment visited.
                    Target.GroundSlope = slope;
                    Target.GroundSlopeGravityDirection = slopeDirection;
                }
            }
            else
            {
                // No walkable segment under the probes, so the element is no longer grounded.
                Target.ClearGround();
            }

            // The ground paths go back to the pool.
            Pankapu.Helper.ColliderUtils.FreeColliderPathsInstance( collisionPaths );
        }
        
        /// <summary>
        /// Decides what happens at an edge point of the ground path. The point is projected onto
        /// the moved probe line; if the back probe passes it the element goes down, and with
        /// StopOnFall the movement is instead cut so the front probe stops at the edge. Otherwise
        /// will-fall is raised when the front probe passes it. The will-fall result counts only for
        /// movement in the facing direction, and going down records the point and clears the
        /// ground.
        /// </summary>
        private void followGroundCheckFall( Vector2 initialBackFoot , Vector2 initialFrontFoot , 
                                            Vector2 targetFrontFoot , Vector2 targetBackFoot , 
                                            Vector2 point , ref Vector2 horizontalDeltaMovement , 
                                            Vector2 horizontalDeltaMovementDirection , out bool willFall , 
                                            out bool fall , ref Vector2 fallPoint )
        {
            //compute initial point
            bool haveWillFallForward = false;
            bool goDownSlope = false;

			//must fall exactly on the given projected fall point + horizontal delta movement
			Vector2 startDirectionPoint = (Vector2)Pankapu.Helper.Math.GetClosestPointOnLine( (Vector3)targetFrontFoot , (Vector3)targetBackFoot , (Vector3)point , false );
			// Back probe after the movement: a back probe at x -0.49 moved by 1 reaches 0.51, and
			// with the edge projected at x 0.3 the offset is -0.21, against the movement, so the
			// element goes down.
			Vector2 horizontalMovementPosition = initialBackFoot + horizontalDeltaMovement;
			Vector2 toCenterPosition = startDirectionPoint - horizontalMovementPosition;

            Vector2 toCenterDir = toCenterPosition.normalized;
            goDownSlope = Vector2.Dot( toCenterDir , horizontalDeltaMovementDirection ) < 0;
            // With StopOnFall the element is held at the edge: the movement becomes the offset
            // from the unmoved front probe to the edge point, and will-fall is raised.
            if( goDownSlope && StopOnFall )
            {
                fall = false;
                horizontalDeltaMovement = startDirectionPoint - initialFrontFoot;
                haveWillFallForward = true;
            }
            //otherwise check for willFall
			else
			{
				// Otherwise the front probe after the movement is compared with the edge in the
				// same way; passing it raises will-fall without leaving the ground.
				Vector2 horizontalMovementPositionBack = initialFrontFoot + horizontalDeltaMovement;
				Vector2 toCenterPositionBack = startDirectionPoint - horizontalMovementPositionBack;

				Vector2 toCenterPositionBackDir = toCenterPositionBack.normalized;
				haveWillFallForward = Vector2.Dot( toCenterPositionBackDir , horizontalDeltaMovementDirection ) < 0;
			}

            // Only movement in the facing direction reports will-fall.
            willFall = haveWillFallForward && Vector2.Dot( horizontalDeltaMovementDirection , Target.ForwardDirection ) > 0;
            fall = goDownSlope;

            // Going down keeps the edge point for followGround's snap test and clears the ground.
            if(fall)
            {
                fallPoint = point;
                Target.ClearGround();
            }
        }

        /// <summary>
        /// Finds, on one path of a ground collider, the walkable segment nearest below the two
        /// probes. For each segment not steeper than SlopeLimit it casts a ray from each probe
        /// along gravityPerpendicular and, when a ray misses, uses the segment end on that side if
        /// it projects onto the probe span. The nearest candidate lying at or along gravity from
        /// its probe replaces the best passed in by reference, with indices ordered along the
        /// movement. Returns true only if this path improved that best.
        /// </summary>
        private bool followGroundFindStartSegment( List<Vector2> points , bool closedCollider , 
													Vector2 detectGroundFront , Vector2 detectGroundBack , 
													Vector2 horizontalDeltaMovementDirection , Vector2 gravityPerpendicular , 
													ref bool hasClosestPoint , ref Vector2 closestPoint , 
													ref float closestPointSqrDistance , ref float closestPointSlope , 
													ref Vector2 closestPointSlopeGravityDirection , 
													ref int closestSegmentStartIndex , ref int closestSegmentEndIndex )
        {
            bool colliderWillStop = false;
            // Absolute components make the angle ignore which way the segment and the
            // perpendicular point, so a segment and its reverse give the same slope.
            Vector2 sideDelta = Pankapu.Helper.Math.Abs( GravityPerpendicularDirection );
            // A zero movement direction falls back to the gravity perpendicular so segment ends
            // still get an order.
            Vector2 horizontalDeltaMovementDirectionAdjusted = horizontalDeltaMovementDirection.sqrMagnitude == 0 ? GravityPerpendicularDirection : horizontalDeltaMovementDirection;

            // A closed path also tests the segment from the last point back to point 0.
            int maxTries = closedCollider ? points.Count : points.Count - 1;

            for (int i = 0; i < maxTries; i++) 
            {
                //get start and end points of the segment
                Vector2 pt01 = points[i];
                // On a closed path the final segment closes back to point 0; on an open one the
                // end is always i + 1.
                int end = ((i + 1 == maxTries) && closedCollider) ? 0 : i + 1;
                Vector2 pt02 = points[end];

                //   segment check   //
                if(pt01.x != pt02.x || pt01.y != pt02.y)
                {
                    //get segment
                    Vector2 segment = pt02 - pt01;
                    Vector2 segmentDirection = segment.normalized;

                    //check the segment isn't perpendicular to gravity direction
                    float segmentSlopeAngle = Pankapu.Helper.Math.AngleBetweenLineOptimizedAbs( Pankapu.Helper.Math.Abs( segmentDirection ) , sideDelta );
                    // Segments steeper than SlopeLimit are never a start segment.
                    if( !checkIfAngleIsObstacle( false , segmentSlopeAngle ) )
                    {
                        //direction from point 1 to point 2 is horizontal direction
                        //direction from point 2 to point 1 is horizontal in the opposite direction
                        //set this variables to get right priority when doing ray casts
                        int adjustedIndex = 0;
                        // The sign of the segment along the movement decides how its ends are
                        // ordered.
                        float dotAdjustedSegmentWithDeltaDirection = Vector2.Dot( segmentDirection , horizontalDeltaMovementDirectionAdjusted );
						Vector2 adjustedPoint01;
                        Vector2 adjustedPoint02;
                        int adjustedSegmentStart;
                        int adjustedSegmentEnd;

                        //segment perpendicular to the delta direction
                        if( dotAdjustedSegmentWithDeltaDirection == 0 )
                        {
                            // Perpendicular to the movement: no candidates are produced and both
                            // indices are -1.
                            adjustedPoint01 = Vector2.zero;
                            adjustedSegmentStart = -1;
                            adjustedPoint02 = Vector2.zero;
                            adjustedSegmentEnd = -1;
                        }
                        else if( dotAdjustedSegmentWithDeltaDirection > 0 )
                        {
                            // Already along the movement: ends kept as they are.
                            adjustedPoint01 = pt01;
                            adjustedSegmentStart = i;
                            adjustedPoint02 = pt02;
                            adjustedSegmentEnd = end;
                        }
                        else
                        {
                            // Against the movement: ends swapped so start to end follows the
                            // movement.
                            adjustedPoint01 = pt02;
                            adjustedSegmentStart = end;
                            adjustedPoint02 = pt01;
                            adjustedSegmentEnd = i;
                        }

                        if(dotAdjustedSegmentWithDeltaDirection != 0)
                        {
                            //check for hit on both segment points and front and back feet position
                            if( Pankapu.Helper.Math.RayIntersectionWithSegmentOptimized( detectGroundFront , gravityPerpendicular , pt01 , segment , 
                                                                                            out Vector2 detectFrontIntersection01 ) )
                            {
                                // Front probe ray hit, recorded with the probe it was cast from.
                                m_followGroundIntersectionStartPoint[ adjustedIndex ] = detectGroundFront;
                                m_followGroundIntersection[ adjustedIndex++ ] = detectFrontIntersection01;
                            }
                            //set the adjusted front foot, could have not hit on segment because both are on the same vertical line, is the same point
							else if( Pankapu.Helper.Math.GetClosestPointOnSegment( detectGroundFront , detectGroundBack , 
																					adjustedPoint02 , out Vector2 closestPointSegmentAdjustFrontFoot ) )
                            {
                                // The ray missed: the segment's forward end is used instead if it
                                // projects onto the probe span, paired with that projection, which
                                // covers an end lying right under the probes.
                                m_followGroundIntersectionStartPoint[ adjustedIndex ] = closestPointSegmentAdjustFrontFoot;
                                m_followGroundIntersection[ adjustedIndex++ ] = adjustedPoint02;
                            }

                            if( Pankapu.Helper.Math.RayIntersectionWithSegmentOptimized( detectGroundBack , gravityPerpendicular , pt01 , segment , 
                                                                                            out Vector2 detectBacktIntersection01 ) )
                            {
                                // Back probe ray hit, recorded the same way.
                                m_followGroundIntersectionStartPoint[ adjustedIndex ] = detectGroundBack;
                                m_followGroundIntersection[ adjustedIndex++ ] = detectBacktIntersection01;
                            }
                            //set the adjusted back foot, could have not hit on segment because both are on the same vertical line, is the same point
							else if( Pankapu.Helper.Math.GetClosestPointOnSegment( detectGroundFront , detectGroundBack , 
																					adjustedPoint01 , out Vector2 closestPointSegmentAdjustBackFoot ) )
                            {
                                // The back ray missed: the segment's rear end is used if it
                                // projects onto the probe span.
                                m_followGroundIntersectionStartPoint[ adjustedIndex ] = closestPointSegmentAdjustBackFoot;
                                m_followGroundIntersection[ adjustedIndex++ ] = adjustedPoint01;
                            }
                        }

                        //find the closest point of all points
                        for (int j = 0; j < adjustedIndex; j++) 
                        {
                            Vector2 intersectionPoint = m_followGroundIntersection[ j ];
                            Vector2 intersectionStart = m_followGroundIntersectionStartPoint[ j ];
                            Vector2 pointDelta = intersectionPoint - intersectionStart;
                            // Candidates lying against gravity from their probe are rejected, and
                            // only a strictly nearer one replaces the best, so the first of two
                            // equal hits wins.
                            float sqrPointDelta = pointDelta.sqrMagnitude;

                            //update closest point only if the dealt with segment is "downward" gravity
                            if(Vector2.Dot( pointDelta , GravityDirection ) >= 0 && sqrPointDelta < closestPointSqrDistance )
                            {
                                // Marks that this path improved the best.
                                colliderWillStop = true;
                                hasClosestPoint = true;
                                closestPoint = intersectionPoint;
                                closestPointSqrDistance = sqrPointDelta;
                                closestPointSlope = segmentSlopeAngle;
                                // Downhill direction of the winning segment, turned to point along
                                // gravity.
                                closestPointSlopeGravityDirection = Vector2.Dot( segmentDirection , GravityDirection ) > 0 ?
                                                                        segmentDirection :
                                                                        -segmentDirection;
                                closestSegmentStartIndex = adjustedSegmentStart;
                                closestSegmentEndIndex = adjustedSegmentEnd;
                            }
                        }
                    }
                }
            }

            return colliderWillStop;
        }

        /// <summary>
        /// Checks the area the collider sweeps over the current walkable segment for other
        /// colliders. The area is the segment's bounding box cut to the swept part along the
        /// movement and stretched by the collider height against gravity; each collider in it other
        /// than this object and the current ground is tested path by path by the overload. The
        /// nearest result wins: a climbable edge moves the element onto it, continues along it with
        /// followGround and sets newGroundFound, while a blocking point cuts the horizontal
        /// movement to reach it and sets the collision side.
        /// </summary>
        private void followGroundObstacleDetection(Vector2 centerOfCollider , Bounds positionColliderBounds , 
                                                float positionColliderMidWidth , float positionColliderWidth , 
                                                float positionColliderMidHeight , float positionColliderHeight , 
                                                Vector2 pt1 , Vector2 pt2 ,
                                                Vector2 ptOffset , Vector2 ptOffsetDirection ,
                                                Vector2 initialBackFoot , Vector2 initialFrontFoot , 
                                                Vector2 targetBackFoot , Vector2 targetFrontFoot ,
                                                Vector2 horizontalCollisionFootPosition , Vector2 collisionLinePt1WithOffset , Vector2 collisionLinePt1WithMovementAndOffset ,
                                                Vector2 horizontalCollisionHeadPosition , Vector2 collisionLinePt2WithOffset , Vector2 collisionLinePt2WithMovementAndOffset ,
                                                Vector2 frontFootPosition , Vector2 horizontalDeltaMovementDirection , 
                                                ref Vector2 horizontalDeltaMovement , ref Vector2 verticalDeltaMovement , 
                                                out bool newGroundFound )
        {
            //   get segment rectangle bounds   //
            Rect obstacleRectBounds = new Rect(  Mathf.Min(pt1.x, pt2.x), Mathf.Min(pt1.y, pt2.y),       // x and y    
                                                Mathf.Abs(pt2.x - pt1.x), Mathf.Abs(pt2.y - pt1.y) );  // width and height


            // Limits across gravity for vertical gravity. Moving +x, the left edge is half a width
            // ahead of the back probe, roughly the centre line, or one width before pt1 if that is
            // further right; the right edge is the moved front probe, or one width past pt2 if
            // that is nearer.
            if (GravityDirection.y != 0)
            {
                if (horizontalDeltaMovementDirection.x < 0)
                {
                    //from frontfoot to backfoot of positioncollider
                    obstacleRectBounds.xMin = Mathf.Max(targetFrontFoot.x, pt2.x - positionColliderWidth);

                    //from back foot of positioncollider to frontfoot
                    obstacleRectBounds.xMax = Mathf.Min(initialBackFoot.x - positionColliderMidWidth, pt1.x + positionColliderWidth);
                }
                else
                {
                    //from backfoot to frontfoot of positioncollider
                    obstacleRectBounds.xMin = Mathf.Max(initialBackFoot.x + positionColliderMidWidth, pt1.x - positionColliderWidth);

                    //from front of positioncollider to backfoot
                    obstacleRectBounds.xMax = Mathf.Min(targetFrontFoot.x, pt2.x + positionColliderWidth);
                }

                // Gravity down: the top is raised by the collider height so anything the collider
                // would run into is included, and the bottom is lifted 0.01 off the segment's
                // lowest point; gravity up mirrors both.
                if (GravityDirection.y < 0)
                {
                    //check above gravity min
                    obstacleRectBounds.yMax += positionColliderHeight;

                    //check below gravity min
                    obstacleRectBounds.yMin += 0.01f;
                }
                else
                {
                    //check above gravity max
                    obstacleRectBounds.yMin -= positionColliderHeight;

                    //check below gravity max
                    obstacleRectBounds.yMax -= 0.01f;
                }
            }
            else
            {
                // Sideways gravity: the same limits with the axes exchanged.
                if (horizontalDeltaMovementDirection.y < 0)
                {
                    //from frontfoot to backfoot of positioncollider
                    obstacleRectBounds.yMin = Mathf.Max(targetFrontFoot.y, pt2.y - positionColliderWidth);

                    //from back foot of positioncollider to frontfoot
                    obstacleRectBounds.yMax = Mathf.Min(initialBackFoot.y - positionColliderMidWidth, pt1.y + positionColliderWidth);
                }
                else
                {
                    //from backfoot to frontfoot of positioncollider
                    obstacleRectBounds.yMin = Mathf.Max(initialBackFoot.y + positionColliderMidWidth, pt1.y - positionColliderWidth);

                    //from front of positioncollider to backfoot
                    obstacleRectBounds.yMax = Mathf.Min(targetFrontFoot.y, pt2.y + positionColliderWidth);
                }

                if (GravityDirection.x < 0)
                {
                    //check above gravity min
                    obstacleRectBounds.xMax += positionColliderHeight;

                    //check below gravity min
                    obstacleRectBounds.xMin += 0.01f;
                }
                else
                {
                    //check above gravity max
                    obstacleRectBounds.xMin -= positionColliderHeight;

                    //check below gravity max
                    obstacleRectBounds.xMax -= 0.01f;
                }
            }

            //retrieve obstacles platform on the rectangle bounds
            newGroundFound = false;
            // All platform layers are queried, one-way ones included; the overload stops their
            // walls from blocking.
            int colliderObstaclesAfterRotation = Physics2D.OverlapAreaNonAlloc( obstacleRectBounds.min , obstacleRectBounds.max , 
                                                                                m_collisionResults , m_allLayers );

            bool isObstacleCollided = false;
            bool isNewGround = false;

            float closestObstacleDistance = float.PositiveInfinity;
            Vector2 closestPointObstacle = Vector2.zero;
            float closestPointSlopeAngle = 0;
            Vector2 closestPointSlopeGravityDirection = Vector2.zero;
            Collider2D closestPointObstacleCollider = null;
            GameObject closestPointObstacleGameObject = null;

            for (int i = 0; i < colliderObstaclesAfterRotation; i++) 
            {
                Collider2D obstacle = m_collisionResults [ i ];
                GameObject obstacleGameObject = obstacle.gameObject;

                // Neither this object nor the current ground can be an obstacle here.
                if(obstacleGameObject != gameObject && obstacleGameObject != Target.Ground)
                {
                    ColliderUtils.ColliderPaths paths = ColliderUtils.GetColliderPathsInstance();
                    if( ColliderUtils.GetColliderPaths( obstacle , ref paths , out bool closedCollider ) )
                    {
                        // One-way when the collider's layer bit is set in OneWayPlatformLayers.
                        bool isOneWayPlatform = (OneWayPlatformLayers.value & (1 << obstacleGameObject.layer)) > 0;

                        for (int j = 0; j < paths.Count; j++) 
                        {
                            // Breakable platforms are looked up so the overload can try to break
                            // them rather than step onto them.
                            AbstractInstantBreakingPlatform instantBreakingPlatform = getInstantBreakingPlatform( obstacleGameObject );

                            if(followGroundObstacleDetection(   obstacleRectBounds , positionColliderWidth , positionColliderHeight , 
                                                                horizontalCollisionFootPosition , horizontalCollisionHeadPosition , 
                                                                pt1 , pt2 , ptOffset , paths.GetPath( j ) , closedCollider , 
                                                                isOneWayPlatform , instantBreakingPlatform , horizontalDeltaMovementDirection , 
                                                                ref horizontalDeltaMovement , 
                                                                out Vector2 pointCollision , out float slopeCollision , 
                                                                out Vector2 pointSlopeGravityDirection ,
                                                                out float distanceCollision , out bool isNewGroundCollision ) )
                            {
                                // Nearest result across all colliders and paths; an equal distance
                                // keeps the earlier one.
                                if(distanceCollision < closestObstacleDistance)
                                {
                                    isObstacleCollided = true;
                                    isNewGround = isNewGroundCollision;
                                    closestPointObstacle = pointCollision;
                                    closestObstacleDistance = distanceCollision;
                                    closestPointObstacleCollider = obstacle;
                                    closestPointObstacleGameObject = obstacleGameObject;
                                    closestPointSlopeAngle = slopeCollision;
                                    closestPointSlopeGravityDirection = pointSlopeGravityDirection;
                                }
                            }
                        }
                    }

                    // Every collider's paths go back to the pool, hit or not.
                    Pankapu.Helper.ColliderUtils.FreeColliderPathsInstance( paths );
                }
            }

            if(isObstacleCollided)
            {
                if(isNewGround)
                {
                    // Centre position with the front probe on the edge point: edge (3,0.2),
                    // movement +x, half width 0.5, half height 1 and gravity down give (2.51,1.2).
                    Vector2 adjustedObstaclePosition = closestPointObstacle - horizontalDeltaMovementDirection * (positionColliderMidWidth - 0.01f) - GravityDirection * positionColliderMidHeight;
                    // Part of the movement along its direction needed to reach that position; the
                    // rest is followed on the new ground.
                    Vector2 projectPointToForwardDir = Pankapu.Helper.Math.GetClosestPointOnLineV2(   centerOfCollider , centerOfCollider + horizontalDeltaMovementDirection , 
                                                                                                        adjustedObstaclePosition , false );
                    Vector2 deltaPositionAdjustedUntilWidth0IsClosestPoint = projectPointToForwardDir - centerOfCollider;
                    Vector2 horizontalDeltaSubstracted = horizontalDeltaMovement - deltaPositionAdjustedUntilWidth0IsClosestPoint;

                    // The vertical part lifts the probe line to the edge point's height.
                    Vector2 heightDirectionDeltaMovement = Pankapu.Helper.Math.GetClosestPointOnLineV2(  initialBackFoot , initialFrontFoot , 
                                                                                                        closestPointObstacle , false );
                    verticalDeltaMovement = closestPointObstacle - heightDirectionDeltaMovement;
                    
                    //follow ground and write vertical delta movement too
                    Vector2 groundFollowVerticalAdjustment = Vector2.zero;

                    // The new ground is set before recursing, so the slope the recursive
                    // followGround publishes belongs to it.
                    Target.SetGround( closestPointObstacleGameObject , closestPointObstacleCollider , 
                                        closestPointSlopeAngle , closestPointSlopeGravityDirection , false );

                    // The recursion starts from the position on the new ground and returns the
                    // part of the remaining movement it allows, plus its own vertical correction.
                    followGround( adjustedObstaclePosition , positionColliderBounds , 
                                    closestPointObstacleGameObject , closestPointObstacleCollider , 
                                    ref horizontalDeltaSubstracted , ref groundFollowVerticalAdjustment );

                    horizontalDeltaMovement = deltaPositionAdjustedUntilWidth0IsClosestPoint + 
                                                horizontalDeltaSubstracted;
                    verticalDeltaMovement = verticalDeltaMovement + groundFollowVerticalAdjustment;

                    newGroundFound = true;
                }
                else
                {
                    // Blocking obstacle: the point is projected onto the leading face, whose two
                    // ends followGround passes in, and the offset from that projection to the
                    // point becomes the whole horizontal movement.
                    Vector2 heightDirectionDeltaMovement = (Vector2)Pankapu.Helper.Math.GetClosestPointOnLine( (Vector3)horizontalCollisionFootPosition , (Vector3)horizontalCollisionHeadPosition , 
                                                                                                      (Vector3)closestPointObstacle , false );
                    Vector2 widthDirectionAdjustment = closestPointObstacle - heightDirectionDeltaMovement;
                    
                    horizontalDeltaMovement = widthDirectionAdjustment;

                    // The side hit is named relative to facing: movement along facing is forward,
                    // against it backward.
                    float directionDotResult = Vector2.Dot( horizontalDeltaMovementDirection , Target.ForwardDirection );

                    CollisionForward = directionDotResult > 0;
                    CollisionBackward = directionDotResult < 0;
                }
            }
        }

        /// <summary>
        /// Tests one path of a collider in the swept rectangle. Segments steeper than SlopeLimit
        /// block unless they belong to a one-way platform: near-vertical ones at whichever end is
        /// nearer along the movement, others only where they meet the ground line, offset by the
        /// collider, within one collider height of the ground. Walkable segments instead offer
        /// their near edge as new ground when the path drops away beyond it and it rises at most
        /// GroundSnap. Distances are measured from the leading face, and an edge takes over an
        /// obstacle at the same distance.
        /// </summary>
        private bool followGroundObstacleDetection( Rect collisionRectangle , float positionColliderWidth , float positionColliderHeight , 
                                                    Vector2 initialFrontFootPosition , Vector2 initialFrontHeadPosition , 
                                                    Vector2 groundPt1 , Vector2 groundPt2 , Vector2 groundOffset , 
                                                    List<Vector2> points , bool closedCollider , bool isOneWayPlatform , 
                                                    AbstractInstantBreakingPlatform instantBreakingPlatform , 
                                                    Vector2 horizontalDeltaMovementDirection , ref Vector2 horizontalDeltaMovement , 
                                                    out Vector2 collisionPoint , out float collisionSlope , 
                                                    out Vector2 collisionSlopeGravityDirection , out float collisionDistance , 
                                                    out bool collisionIsNewGround )
        {
            // A closed path also tests the segment from the last point back to point 0.
            int maxTries = closedCollider ? points.Count : points.Count - 1;
            bool foundCollision = false;
            collisionPoint = Vector2.zero;
            collisionSlope = 0;
            collisionSlopeGravityDirection = Vector2.zero;
            collisionDistance = float.PositiveInfinity;
            collisionIsNewGround = false;

            for (int i = 0; i < maxTries; i++) 
            {
                //get start and end points of the segment
                Vector2 pt01 = points [ i ];
                int next = i + 1;
                if(closedCollider && next == maxTries)
                    next = 0;

                Vector2 pt02 = points [ next ];

                // Only segments crossing the rectangle are considered; repeated points form no
                // segment.
                if( pt01 != pt02 && Pankapu.Helper.Math.LineIntersectsRect( pt01 , pt02 , collisionRectangle ) )
                {
                    Vector2 segment = pt02 - pt01;
                    Vector2 segmentDirection = segment.normalized;

                    //orient the segment against gravity
                    Vector2 upwardSegmentDirection = segmentDirection;
                    Vector2 upperPoint = pt02;
                    Vector2 lowerPoint = pt01;
                    // Segments are turned to point against gravity, with their upper and lower
                    // ends named to match, so slope and direction compare consistently.
                    if( Vector2.Dot( upwardSegmentDirection , GravityDirection ) > 0 )
                    {
                        upwardSegmentDirection = -upwardSegmentDirection;
                        upperPoint = pt01;
                        lowerPoint = pt02;
                    }

                    float segmentSlopeAngle = Pankapu.Helper.Math.AngleBetweenLine( GravityPerpendicularDirection , upwardSegmentDirection );
                    if( checkIfAngleIsObstacle( false , segmentSlopeAngle ) )
                    {
                        //walls of one way platforms never block
                        if( !isOneWayPlatform )
                        {
                            // Segments at 89 degrees or more count as vertical walls and always
                            // block.
                            bool isBlocking = segmentSlopeAngle >= 89f;
                            Vector2 obstaclePoint;

                            if( isBlocking )
                            {
                                //vertical wall, use the end closest along the movement
                                Vector2 projectedPt01 = Pankapu.Helper.Math.GetClosestPointOnLineV2( initialFrontFootPosition , initialFrontFootPosition + horizontalDeltaMovementDirection , pt01 , false );
                                Vector2 projectedPt02 = Pankapu.Helper.Math.GetClosestPointOnLineV2( initialFrontFootPosition , initialFrontFootPosition + horizontalDeltaMovementDirection , pt02 , false );
                                float distancePt01 = Vector2.Distance( initialFrontFootPosition , projectedPt01 );
                                float distancePt02 = Vector2.Distance( initialFrontFootPosition , projectedPt02 );
                                // The wall end nearer along the movement is the contact point; on
                                // a tie pt01.
                                obstaclePoint = distancePt01 <= distancePt02 ? pt01 : pt02;
                            }
                            else
                            {
                                // Whether the ground segment descends along the movement;
                                // groundOffset is the ground segment vector followGround passes,
                                // already ordered along the movement.
                                bool groundGoesDown = Vector2.Dot( groundOffset , GravityDirection ) > 0;
                                Vector2 groundLinePt1 , groundLinePt2;

                                if( groundGoesDown )
                                {
                                    if( Vector2.Dot( upwardSegmentDirection , horizontalDeltaMovementDirection ) >= 0 )
                                    {
                                        // Descending ground with an obstacle leaning along the
                                        // movement: the ground line is shifted along the obstacle
                                        // by the collider height.
                                        Vector2 heightOffset = upwardSegmentDirection * positionColliderHeight;
                                        groundLinePt1 = groundPt1 + heightOffset;
                                        groundLinePt2 = groundPt2 + heightOffset;
                                    }
                                    else
                                    {
                                        // Descending ground with an obstacle leaning back: the
                                        // ground line is shifted forward by the collider width.
                                        Vector2 widthOffset = horizontalDeltaMovementDirection * positionColliderWidth;
                                        groundLinePt1 = groundPt1 + widthOffset;
                                        groundLinePt2 = groundPt2 + widthOffset;
                                    }
                                }
                                else if( Vector2.Dot( upwardSegmentDirection , horizontalDeltaMovementDirection ) <= 0 )
                                {
                                    // Level or rising ground with an obstacle leaning back: the
                                    // ground line is shifted up the obstacle by the collider
                                    // height.
                                    groundLinePt1 = groundPt1 + upwardSegmentDirection * positionColliderHeight;
                                    groundLinePt2 = groundPt2 + upwardSegmentDirection * positionColliderHeight;
                                }
                                else
                                {
                                    // Rising ground with an obstacle leaning forward: the ground
                                    // line is used as it is.
                                    groundLinePt1 = groundPt1;
                                    groundLinePt2 = groundPt2;
                                }

                                // Where the obstacle's line meets the shifted ground line; the
                                // point is then kept on the obstacle segment, clamped to the upper
                                // end above it and to the lower end when further below than the
                                // segment's length.
                                if( Pankapu.Helper.Math.LinesIntersection( pt01 , pt02 , groundLinePt1 , groundLinePt2 , false , out obstaclePoint ) )
                                {
                                    //keep the point inside the segment
                                    Vector2 deltaFromUpperPoint = obstaclePoint - upperPoint;
                                    Vector2 deltaFromUpperPointDirection = deltaFromUpperPoint.normalized;
                                    if( Vector2.Dot( deltaFromUpperPointDirection , upwardSegmentDirection ) > 0 )
                                        obstaclePoint = upperPoint;
                                    else if( deltaFromUpperPoint.sqrMagnitude > segment.sqrMagnitude )
                                        obstaclePoint = lowerPoint;

                                    //measure the height of the obstacle point over the ground
                                    Vector2 footPoint = groundGoesDown ? obstaclePoint - horizontalDeltaMovementDirection * positionColliderWidth : obstaclePoint;
                                    // Height check: the point, moved back one width when the
                                    // ground descends, is dropped along gravity onto the ground
                                    // segment; if that misses, the nearer ground end is used and
                                    // the foot point slides along the movement line to line up
                                    // with it.
                                    Vector2 groundPoint;
                                    if( !Pankapu.Helper.Math.RayIntersectionWithSegment( footPoint , GravityDirection , groundPt1 , groundPt2 , out groundPoint ) )
                                    {
                                        Vector2 deltaFromGroundStart = footPoint - groundPt1;
                                        Vector2 deltaFromGroundStartDirection = deltaFromGroundStart.normalized;
                                        if( Vector2.Dot( deltaFromGroundStartDirection , groundOffset ) < 0 )
                                        {
                                            footPoint = Pankapu.Helper.Math.GetClosestPointOnLineV2( footPoint , footPoint + horizontalDeltaMovementDirection , groundPt1 , false );
                                            groundPoint = groundPt1;
                                        }
                                        else
                                        {
                                            footPoint = Pankapu.Helper.Math.GetClosestPointOnLineV2( footPoint , footPoint + horizontalDeltaMovementDirection , groundPt2 , false );
                                            groundPoint = groundPt2;
                                        }
                                    }

                                    float heightOverGround = Vector2.Distance( footPoint , groundPoint );
                                    // The obstacle blocks when its point lies within the collider
                                    // height of the ground; a higher point leaves room to pass
                                    // beneath it.
                                    isBlocking = heightOverGround <= positionColliderHeight;
                                }
                            }

                            if( isBlocking )
                            {
                                // Distance from the leading face line; only a strictly nearer
                                // point replaces an earlier result.
                                Vector2 closestPointOnFront = Pankapu.Helper.Math.GetClosestPointOnLineV2( initialFrontFootPosition , initialFrontHeadPosition , obstaclePoint , false );
                                float obstacleDistance = Vector2.Distance( closestPointOnFront , obstaclePoint );
                                if( obstacleDistance < collisionDistance )
                                {
                                    foundCollision = true;
                                    collisionIsNewGround = false;
                                    collisionPoint = obstaclePoint;
                                    collisionDistance = obstacleDistance;
                                }
                            }
                        }
                    }
                    else if( !instantBreakingPlatform || !instantBreakingPlatform.TryToBreak( Target ) )
                    {
                        //walkable segment, check if its edge can be climbed as a new ground
                        Vector2 edgePoint;
                        // A walkable segment whose breakable platform, if any, did not break: its
                        // near edge relative to the movement may be a step onto new ground.
                        Vector2 neighbourPoint = Vector2.zero;
                        bool hasNeighbour = false;

                        // Moving along the segment, the near edge is pt01 and its neighbour is
                        // searched backwards; otherwise the edge is pt02 and the search goes
                        // forwards.
                        if( Vector2.Dot( horizontalDeltaMovementDirection , segmentDirection ) > 0 )
                        {
                            edgePoint = pt01;
                            int neighbourIndex = i;
                            int tries = 0;
                            // The neighbour search skips points equal to the edge, wrapping on a
                            // closed path and stopping at the ends of an open one, for at most
                            // eleven steps.
                            do
                            {
                                neighbourIndex--;
                                bool validIndex = true;
                                if( neighbourIndex < 0 )
                                {
                                    if( closedCollider )
                                        neighbourIndex = points.Count - 1;
                                    else
                                        validIndex = false;
                                }

                                if( validIndex )
                                {
                                    neighbourPoint = points[ neighbourIndex ];
                                    hasNeighbour = neighbourPoint != edgePoint;
                                }
                            } while( tries++ < 10 && ( (closedCollider && !hasNeighbour) || (!closedCollider && !hasNeighbour && neighbourIndex > 0) ) );
                        }
                        else
                        {
                            edgePoint = pt02;
                            int neighbourIndex = next;
                            int tries = 0;
                            do
                            {
                                neighbourIndex++;
                                bool validIndex = true;
                                if( neighbourIndex == points.Count )
                                {
                                    if( closedCollider )
                                        neighbourIndex = 0;
                                    else
                                        validIndex = false;
                                }

                                if( validIndex )
                                {
                                    neighbourPoint = points[ neighbourIndex ];
                                    hasNeighbour = neighbourPoint != edgePoint;
                                }
                            } while( tries++ < 10 && ( (closedCollider && !hasNeighbour) || (!closedCollider && !hasNeighbour && neighbourIndex < points.Count) ) );
                        }

                        // Without a distinct neighbour the edge is treated as the open end of the
                        // path.
                        bool isGroundEdge = !hasNeighbour;
                        if( hasNeighbour )
                        {
                            Vector2 neighbourDelta = neighbourPoint - edgePoint;
                            float neighbourDotGravity = Vector2.Dot( neighbourDelta.normalized , GravityDirection );
                            // The edge is a top corner only when the path drops from it along
                            // gravity; a neighbour rising above it means the surface continues
                            // upward.
                            isGroundEdge = neighbourDotGravity > 0;
                        }

                        if( isGroundEdge )
                        {
                            // Height of the edge over the current ground line.
                            Vector2 edgeOnGround = Pankapu.Helper.Math.GetClosestPointOnLineV2( groundPt1 , groundPt2 , edgePoint , false );
                            Vector2 edgeHeight = edgePoint - edgeOnGround;

                            //only small steps above the ground
                            if( Vector2.Dot( edgeHeight , GravityDirection ) <= 0 && edgeHeight.magnitude <= GroundSnap )
                            {
                                // Accepted when at or above the ground line and no higher than
                                // GroundSnap: with 0.5, an edge 0.3 up is stepped onto and one 0.6
                                // up is not. The comparison uses less-or-equal, so an edge at the
                                // same distance as an earlier obstacle takes over.
                                Vector2 closestPointOnFront = Pankapu.Helper.Math.GetClosestPointOnLineV2( initialFrontFootPosition , initialFrontHeadPosition , edgePoint , false );
                                float edgeDistance = Vector2.Distance( closestPointOnFront , edgePoint );
                                if( edgeDistance <= collisionDistance )
                                {
                                    foundCollision = true;
                                    collisionIsNewGround = true;
                                    collisionPoint = edgePoint;
                                    collisionDistance = edgeDistance;
                                    collisionSlope = segmentSlopeAngle;
                                    // Downhill direction of the new ground, the upward-turned
                                    // segment reversed along gravity.
                                    collisionSlopeGravityDirection = -upwardSegmentDirection;
                                }
                            }
                        }
                    }
                }
            }

            return foundCollision;
        }

        /// <summary>
        /// Airborne sweep across gravity: builds the swept rectangle, the leading-face collision
        /// line and its moved copy, and hands them to detection with itself as the retry method. A
        /// hit on a segment steeper than SlopeLimit sets CollisionForward or CollisionBackward from
        /// facing. Returns whether detection reports a collision, with its collider and slope.
        /// </summary>
        private bool horizontalDetection(   Vector2 centerOfCollider , Bounds positionColliderBounds , 
                                            ref Vector2 horizontalDeltaMovement , ref Vector2 verticalDeltaMovement , 
                                            bool addPerpendicularDeltaMovement , bool firstCollisionDetection , 
                                            out Collider2D collisionCollider , out float collisionSlope , out Vector2 collisionSlopeGravityDirection)
        {
            // With horizontal detection off the movement is left as it is and no collision is
            // reported.
            if(!HorizontalDetection)
            {
                collisionCollider = null;
                collisionSlope = 0;
                collisionSlopeGravityDirection = Vector2.zero;
                
                return false;
            }

            //init
            float positionColliderWidth;
            float positionColliderMidWidth;
            float positionColliderHeight;
            float positionColliderMidHeight;

            Vector2 detectionSideDirection = horizontalDeltaMovement.normalized;
            // When addPerpendicularDeltaMovement is set the vertical part has already been
            // resolved, so the swept rectangle starts from the centre moved by it.
            Vector2 footPositionBaseline = addPerpendicularDeltaMovement ? centerOfCollider + verticalDeltaMovement : centerOfCollider;
            
            //get collision positions
            Vector2 backFootPosition = Vector2.zero;
            Vector2 frontFootPosition = Vector2.zero;
            Vector2 verticalFrontFootPosition = Vector2.zero;
            Vector2 verticalBackFootPosition = Vector2.zero;
            Vector2 verticalFrontFootPositionWithHorizontalMovement = Vector2.zero;
            Vector2 verticalBackFootPositionWithHorizontalMovement = Vector2.zero;
            Vector2 verticalFrontHeadPosition = Vector2.zero;
            Vector2 verticalBackHeadPosition = Vector2.zero;

            Vector2 verticalCollisionPoint01;
            Vector2 verticalCollisionPoint02;
            
            if(GravityDirection.y != 0)
            {
                positionColliderWidth = positionColliderBounds.size.x;
                positionColliderMidWidth = positionColliderBounds.extents.x;
                positionColliderHeight = positionColliderBounds.size.y;
                positionColliderMidHeight = positionColliderBounds.extents.y;

                // Traced for centre (0,0), extents (0.5,1), gravity down and movement (0.3,0): the
                // rectangle runs from (0,-0.99) to (0.8,0.99), from the centre line to the moved
                // leading face and 0.01 inside top and bottom.
                float sideDirection = Mathf.Sign( horizontalDeltaMovement.x );
                float frontFootPositionX = footPositionBaseline.x + positionColliderBounds.extents.x * sideDirection;
                float frontFootPositionXWithHorizontalDetection = frontFootPositionX + horizontalDeltaMovement.x;
                float verticalPerpendicularSideDistance = positionColliderBounds.extents.y - 0.01f;
                backFootPosition = new Vector2( Mathf.Min( footPositionBaseline.x, frontFootPositionXWithHorizontalDetection ) , footPositionBaseline.y - verticalPerpendicularSideDistance );
                frontFootPosition = new Vector2( Mathf.Max( footPositionBaseline.x, frontFootPositionXWithHorizontalDetection ) , footPositionBaseline.y + verticalPerpendicularSideDistance );
                // The leading face as the collision line, from (0.5,-0.99) to (0.5,0.99) in that
                // example; the moved copies add the movement.
                verticalFrontFootPosition = new Vector2( frontFootPositionX , backFootPosition.y );
                verticalBackFootPosition = new Vector2( frontFootPositionX , frontFootPosition.y );
                verticalFrontFootPositionWithHorizontalMovement = verticalFrontFootPosition + horizontalDeltaMovement;
                verticalBackFootPositionWithHorizontalMovement = verticalBackFootPosition + horizontalDeltaMovement;
                // Leading corners at full height, (0.5,-1) and (0.5,1) in the example; detection
                // uses the nearer one to correct the vertical part after a slide.
                verticalFrontHeadPosition = new Vector2( centerOfCollider.x + positionColliderBounds.extents.x * sideDirection , centerOfCollider.y + positionColliderBounds.extents.y * Mathf.Sign( GravityDirection.y ) );
                verticalBackHeadPosition = new Vector2( centerOfCollider.x + positionColliderBounds.extents.x * sideDirection , centerOfCollider.y - positionColliderBounds.extents.y * Mathf.Sign( GravityDirection.y ) );
                float horizontalPerpendicularDistance = positionColliderBounds.extents.x - 0.01f;
                float horizontalPerpendicularDistanceHeadPosition = centerOfCollider.y + (positionColliderBounds.extents.y - 0.01f) * Mathf.Sign( GravityDirection.y );
                // Gravity-face points 0.01 inside both sides, (-0.49,-0.99) and (0.49,-0.99) in
                // the example, used as the feet for the one-way platform test.
                verticalCollisionPoint01 = new Vector2( centerOfCollider.x - horizontalPerpendicularDistance , horizontalPerpendicularDistanceHeadPosition );
                verticalCollisionPoint02 = new Vector2( centerOfCollider.x + horizontalPerpendicularDistance , horizontalPerpendicularDistanceHeadPosition );
            }
            else
            {
                // Sideways gravity: the same layout with the axes exchanged.
                positionColliderWidth = positionColliderBounds.size.y;
                positionColliderMidWidth = positionColliderBounds.extents.y;
                positionColliderHeight = positionColliderBounds.size.x;
                positionColliderMidHeight = positionColliderBounds.extents.x;

                float sideDirection = Mathf.Sign( horizontalDeltaMovement.y );
                float frontFootPositionY = footPositionBaseline.y + positionColliderBounds.extents.y * sideDirection;
                float frontFootPositionYWithHorizontalDetection = frontFootPositionY + horizontalDeltaMovement.y;
                float horizontalPerpendicularSideDistance = positionColliderBounds.extents.x - 0.01f;
                backFootPosition = new Vector2( footPositionBaseline.x - horizontalPerpendicularSideDistance , Mathf.Min( footPositionBaseline.y , frontFootPositionYWithHorizontalDetection ) );
                frontFootPosition = new Vector2( footPositionBaseline.x + horizontalPerpendicularSideDistance , Mathf.Max( footPositionBaseline.y , frontFootPositionYWithHorizontalDetection ) );
                verticalFrontFootPosition = new Vector2( backFootPosition.x, frontFootPositionY );
                verticalBackFootPosition = new Vector2( frontFootPosition.x , frontFootPositionY );
                verticalFrontFootPositionWithHorizontalMovement = verticalFrontFootPosition + horizontalDeltaMovement;
                verticalBackFootPositionWithHorizontalMovement = verticalBackFootPosition + horizontalDeltaMovement;
                verticalFrontHeadPosition = new Vector2( centerOfCollider.x + positionColliderBounds.extents.x * Mathf.Sign( GravityDirection.x ) , centerOfCollider.y + positionColliderBounds.extents.y * sideDirection );
                verticalBackHeadPosition = new Vector2( centerOfCollider.x - positionColliderBounds.extents.x * Mathf.Sign( GravityDirection.x ) , centerOfCollider.y + positionColliderBounds.extents.y * sideDirection );
                float verticalPerpendicularDistance = positionColliderBounds.extents.y - 0.01f;
                float verticalPerpendicularDistanceHeadPosition = centerOfCollider.x + (positionColliderBounds.extents.x - 0.01f) * Mathf.Sign( GravityDirection.x );
                verticalCollisionPoint01 = new Vector2( verticalPerpendicularDistanceHeadPosition , centerOfCollider.y - verticalPerpendicularDistance );
                verticalCollisionPoint02 = new Vector2( verticalPerpendicularDistanceHeadPosition , centerOfCollider.y + verticalPerpendicularDistance );
            }

            //get obstacle detection area
            Rect obstacleRectBounds = new Rect( backFootPosition.x , backFootPosition.y , 
                                                 frontFootPosition.x - backFootPosition.x , frontFootPosition.y - backFootPosition.y );


            //get vertical detection
            Vector2 distanceSideOffset = -0.01f * detectionSideDirection;
            // Leading face pulled back 0.01 against the movement, x 0.49 in the example.
            Vector2 foot01WithOffset = verticalFrontFootPosition + distanceSideOffset;
            Vector2 foot02WithOffset = verticalBackFootPosition + distanceSideOffset;

            Vector2 sideOffset = 0.02f * detectionSideDirection;
            Vector2 foot01WithOffsetAndMovement = verticalFrontFootPositionWithHorizontalMovement + sideOffset;
            // Moved leading face pushed a further 0.02, x 0.82 in the example. Detection then
            // queries all platform layers, ignores steep one-way segments, treats an uphill slope
            // as ground to walk, uses the normal obstacle test and never breaks platforms.
            Vector2 foot02WithOffsetAndMovement = verticalBackFootPositionWithHorizontalMovement + sideOffset;

            //detection
            bool collided = detection(  centerOfCollider , positionColliderBounds , positionColliderMidWidth , positionColliderWidth , 
                                        positionColliderMidHeight , positionColliderHeight , obstacleRectBounds , 
                                        verticalCollisionPoint01 , verticalCollisionPoint02 ,
                                        verticalFrontFootPosition , foot01WithOffset , foot01WithOffsetAndMovement ,
                                        verticalBackFootPosition , foot02WithOffset , foot02WithOffsetAndMovement ,
                                        verticalFrontHeadPosition , verticalBackHeadPosition , false ,  true , true ,
                                        firstCollisionDetection , false , false , ref horizontalDeltaMovement , 
                                        ref verticalDeltaMovement , out Collider2D detectedCollider , out float detectedSlope , 
                                        out Vector2 detectedSlopeGravityDirection , horizontalDetection );

            if(collided)
            {
                collisionCollider = detectedCollider;
                collisionSlope = detectedSlope;
                collisionSlopeGravityDirection = detectedSlopeGravityDirection;

                // Only steep hits count as side collisions; a slope walked onto or slid along
                // leaves the flags alone.
                if(checkIfAngleIsObstacle( false , collisionSlope ) )
                {
                    //set collided forward or backward
                    float result = Vector2.Dot( detectionSideDirection , Target.ForwardDirection );

                    CollisionForward = result > 0;
                    CollisionBackward = result < 0;
                }
            }
            else
            {
                collisionCollider = null;
                collisionSlope = 0;
                collisionSlopeGravityDirection = Vector2.zero;
            }
                
            return collided;
        }

        /// <summary>
        /// Probe of doVerticalDetection, the counterpart of horizontalDetection's set-up along
        /// gravity: the face met first (the feet when falling or still, the head when going up),
        /// that face pulled back 0.01 and pushed by the movement plus 0.02, and the area between.
        /// </summary>
        private void getVerticalDetectionVars(  Vector2 centerOfCollider , Bounds positionColliderBounds , Vector2 verticalDeltaMovement , 
                                                Vector2 horizontalDeltaMovement , bool addPerpendicularDeltaMovement , 
                                                out Rect collisionRectangle , out bool isGoingUp , 
                                                out Vector2 collisionLinePt1 , out Vector2 collisionLinePt2 , 
                                                out Vector2 oppositeLinePt1 , out Vector2 oppositeLinePt2 , 
                                                out Vector2 collisionLinePt1WithOffset , out Vector2 collisionLinePt2WithOffset , 
                                                out Vector2 collisionLinePt1WithMovementAndOffset , out Vector2 collisionLinePt2WithMovementAndOffset , 
                                                out Vector2 perpendicularCollisionPt1 , out Vector2 perpendicularCollisionPt2 , 
                                                out float directionSize , out float directionMidSize , 
                                                out float perpendicularDirectionSize , out float perpendicularDirectionMidSize )
        {
            // Going up when the vertical part points against gravity; a zero vertical part counts
            // as not going up, so the gravity-side face is probed.
            isGoingUp = Vector2.Dot( verticalDeltaMovement , GravityDirection ) < 0;
            Vector2 detectionSideDirection = isGoingUp ? -GravityDirection : GravityDirection;
            Vector2 lineBaseline = addPerpendicularDeltaMovement ? centerOfCollider + horizontalDeltaMovement : centerOfCollider;

            //half size toward the face met first, and half size across it (0.01 inside for the lines)
            Vector2 sideExtent;
            Vector2 acrossExtent;
            if(GravityDirection.y != 0)
            {
                directionSize = positionColliderBounds.size.y;
                directionMidSize = positionColliderBounds.extents.y;
                perpendicularDirectionSize = positionColliderBounds.size.x;
                perpendicularDirectionMidSize = positionColliderBounds.extents.x;
                // Offset to the face met first, and half-size across it; traced below for centre
                // (0,0), extents (0.5,1), gravity down and movement (0,-0.3).
                sideExtent = new Vector2( 0 , positionColliderBounds.extents.y * Mathf.Sign( detectionSideDirection.y ) );
                acrossExtent = new Vector2( positionColliderBounds.extents.x , 0 );
            }
            else
            {
                directionSize = positionColliderBounds.size.x;
                directionMidSize = positionColliderBounds.extents.x;
                perpendicularDirectionSize = positionColliderBounds.size.y;
                perpendicularDirectionMidSize = positionColliderBounds.extents.y;
                sideExtent = new Vector2( positionColliderBounds.extents.x * Mathf.Sign( detectionSideDirection.x ) , 0 );
                acrossExtent = new Vector2( 0 , positionColliderBounds.extents.y );
            }
            // Across half-size reduced by 0.01: extents 0.5 give 0.49.
            Vector2 acrossLineExtent = acrossExtent - 0.01f * acrossExtent.normalized;

            // Collision line on the face met first: (-0.49,-1) to (0.49,-1) in the example.
            collisionLinePt1 = lineBaseline + sideExtent - acrossLineExtent;
            collisionLinePt2 = lineBaseline + sideExtent + acrossLineExtent;
            oppositeLinePt1 = lineBaseline - sideExtent - acrossLineExtent;
            oppositeLinePt2 = lineBaseline - sideExtent + acrossLineExtent;

            Vector2 distanceSideOffset = -0.01f * detectionSideDirection;
            // Pulled back 0.01 against the detection side: y -0.99 in the example.
            collisionLinePt1WithOffset = collisionLinePt1 + distanceSideOffset;
            collisionLinePt2WithOffset = collisionLinePt2 + distanceSideOffset;

            Vector2 sideOffset = 0.02f * detectionSideDirection;
            // Moved and pushed 0.02 further: y -1.32 in the example.
            collisionLinePt1WithMovementAndOffset = collisionLinePt1 + verticalDeltaMovement + sideOffset;
            collisionLinePt2WithMovementAndOffset = collisionLinePt2 + verticalDeltaMovement + sideOffset;

            // Full-width corners of the met face, (-0.5,-1) and (0.5,-1) in the example.
            perpendicularCollisionPt1 = centerOfCollider + sideExtent - acrossExtent;
            perpendicularCollisionPt2 = centerOfCollider + sideExtent + acrossExtent;

            //from the centre line to the moved face
            Vector2 areaPt1 = lineBaseline - acrossLineExtent;
            // Far corner of the area; with (-0.49,0) as the other corner the rectangle spans x
            // -0.49 to 0.49 and y -1.3 to 0.
            Vector2 areaPt2 = collisionLinePt2 + verticalDeltaMovement;
            collisionRectangle = new Rect(  Mathf.Min( areaPt1.x , areaPt2.x ) , Mathf.Min( areaPt1.y , areaPt2.y ) , 
                                            Mathf.Abs( areaPt2.x - areaPt1.x ) , Mathf.Abs( areaPt2.y - areaPt1.y ) );
        }

        /// <summary>
        /// Runs the vertical sweep unless VerticalDetection is off, and reports whether the
        /// movement went up. Going up, one-way platforms are left out of the query; going down or
        /// standing still, breakable platforms may be broken. The obstacle test is inverted, so
        /// segments at or below SlopeLimit stop the movement as floors or ceilings while steeper
        /// ones are slid along.
        /// </summary>
        private bool doVerticalDetection( Vector2 centerOfCollider , Bounds positionColliderBounds , 
                                            ref Vector2 verticalDeltaMovement , ref Vector2 horizontalDeltaMovement , 
                                            bool addPerpendicularDeltaMovement , bool firstCollisionDetection , 
                                            out bool isGoingUp , out Collider2D collisionCollider , out float collisionSlope , 
                                            out Vector2 collisionSlopeGravityDirection )
        {
            //check movement
            if(!VerticalDetection)
            {
                // With vertical detection off nothing is reported and the movement is left as it
                // is.
                collisionCollider = null;
                collisionSlope = 0;
                collisionSlopeGravityDirection = Vector2.zero;
                isGoingUp = false;

                return false;
            }

            //init vars
            getVerticalDetectionVars(   centerOfCollider , positionColliderBounds , verticalDeltaMovement , 
                                        horizontalDeltaMovement , addPerpendicularDeltaMovement , 
                                        out Rect collisionRectangle , out isGoingUp , 
                                        out Vector2 collisionLinePt1 , out Vector2 collisionLinePt2 , 
                                        out Vector2 oppositeLinePt1 , out Vector2 oppositeLinePt2 , 
                                        out Vector2 collisionLinePt1WithOffset , out Vector2 collisionLinePt2WithOffset , 
                                        out Vector2 collisionLinePt1WithMovementAndOffset , out Vector2 collisionLinePt2WithMovementAndOffset , 
                                        out Vector2 perpendicularCollisionPt1 , out Vector2 perpendicularCollisionPt2 , 
                                        out float directionSize , out float directionMidSize , 
                                        out float perpendicularDirectionSize , out float perpendicularDirectionMidSize  );

            // The pulled-back face line is passed both as the feet for the one-way test and as the
            // collision line, and verticalDetection is the method slideOnSlope reruns from the end
            // of a slope.
            return detection(   centerOfCollider , positionColliderBounds , directionMidSize , directionSize , 
                                perpendicularDirectionMidSize , perpendicularDirectionSize , collisionRectangle , 
                                collisionLinePt1WithOffset , collisionLinePt2WithOffset , 
                                collisionLinePt1 , collisionLinePt1WithOffset , collisionLinePt1WithMovementAndOffset , 
                                collisionLinePt2 , collisionLinePt2WithOffset , collisionLinePt2WithMovementAndOffset , 
                                perpendicularCollisionPt1 , perpendicularCollisionPt2 ,
                                isGoingUp , isGoingUp , false , firstCollisionDetection , true , !isGoingUp ,
                                ref verticalDeltaMovement , ref horizontalDeltaMovement , out collisionCollider , out collisionSlope , 
                                out collisionSlopeGravityDirection , verticalDetection );
        }
        
        /// <summary>
        /// Wraps doVerticalDetection with contact bookkeeping: a hit going up raises
        /// CollisionAbove, a hit going down lowers will-fall and makes the hit collider the ground,
        /// and no hit clears the ground. A slide that met nothing also returns false, so it too
        /// clears the ground.
        /// </summary>
        private bool verticalDetection( Vector2 centerOfCollider , Bounds positionColliderBounds , 
                                        ref Vector2 verticalDeltaMovement , ref Vector2 horizontalDeltaMovement , 
                                        bool addPerpendicularDeltaMovement , bool firstCollisionDetection , 
                                        out Collider2D collisionCollider , out float collisionSlope , out Vector2 collisionSlopeGravityDirection )
        {
            bool returnResult = doVerticalDetection(centerOfCollider , positionColliderBounds , 
                                                    ref verticalDeltaMovement , ref horizontalDeltaMovement ,
                                                    addPerpendicularDeltaMovement , firstCollisionDetection , 
                                                    out bool isGoingUp , out Collider2D nil , out float nil2 , out Vector2 nil3 );

            if( returnResult )
            {
                collisionCollider = nil;
                collisionSlope = nil2;
                collisionSlopeGravityDirection = nil3;

                if(isGoingUp)
                {
                    CollisionAbove = true;
                }
                else
                {
                    m_willfallForward = false;
                    Target.SetGround( collisionCollider.gameObject , collisionCollider , 
                                        collisionSlope , collisionSlopeGravityDirection , false );
                }
            }
            else
            {
                collisionCollider = null;
                collisionSlope = 0;
                collisionSlopeGravityDirection = Vector2.zero;

                Target.ClearGround();
            }
            
            return returnResult;
        }

        /// <summary>
        /// Core sweep shared by horizontal and vertical movement. It overlaps collisionRectangle,
        /// asks obstacleDetection for the nearest hit on each path of every other collider, and
        /// keeps the nearest overall. An obstacle hit, or with setSlideAsGround a walkable slope
        /// rising against the movement, stops the movement at the collision line; the slope case
        /// then grounds the element and follows the slope with the rest. Any other hit is slid
        /// along through slideOnSlope, and breakable platforms nearer than the final hit are
        /// broken.
        /// </summary>
        private bool detection( Vector2 centerOfCollider , Bounds positionColliderBounds , 
                                float directionMidSize , float directionSize , 
                                float perpendicularDirectionMidSize , float perpendicularDirectionSize ,
                                Rect collisionRectangle , Vector2 foot01WithOffset , 
                                Vector2 foot02WithOffset , Vector2 collisionLinePt1 , Vector2 collisionLinePt1WithOffset , 
                                Vector2 collisionLinePt1WithMovementAndOffset , Vector2 collisionLinePt2 , Vector2 collisionLinePt2WithOffset , 
                                Vector2 collisionLinePt2WithMovementAndOffset , Vector2 perpendicularCollisionPt1 , 
                                Vector2 perpendicularCollisionPt2 , bool ignoreOneWayPlatform , bool ignoreOneWayPlatformAsObstacle , 
                                bool setSlideAsGround , bool firstCollisionDetection , bool invertObstacleSignComparison , 
                                bool destroyInstantBreakingPlatform , ref Vector2 deltaMovement , ref Vector2 perpendicularDeltaMovement , 
                                out Collider2D collisionCollider , out float collisionSlope , out Vector2 collisionSlopeGravityDirection ,
                                detectionDelegate detectionMethod)
        {
            //compute
            Vector2 deltaDir = deltaMovement.normalized;
            // Unit direction of the perpendicular part, used to tell whether a correction opposes
            // it.
            Vector2 perpendiculaDir = perpendicularDeltaMovement.normalized;

            // Cleared before obstacleDetection records breakable platforms for this call.
            m_instantBreakingPlatformCount = 0;
            // One-way platforms are left out of the query when ignoreOneWayPlatform is set.
            int colliderObstaclesAfterRotation = Physics2D.OverlapAreaNonAlloc( collisionRectangle.min , collisionRectangle.max , 
                                                                                m_collisionResults , ignoreOneWayPlatform ? PlatformLayers : m_allLayers );

            bool collided = false;

            // Best hit over all colliders, together with the path data slideOnSlope needs to walk
            // from it.
            float closestObstacleDistance = Mathf.Infinity;
            Vector2 closestPointObstacle = Vector2.zero;
            bool closestPointIsObstacle = false;
            float closestPointSlopeAngle = 0;
            Vector2 closestPointSlopeGravityDirection = Vector2.zero;
            Collider2D closestPointObstacleCollider = null;
            List<Vector2> closestPointObstaclePoints = null;
            bool closestPointObstacleIsClosedCollider = false;
            int closestPointObstacleStartIndex = -1;
            int closestPointObstacleEndIndex = -1;
            // Pooled paths of the current best collider, kept out of the pool because
            // closestPointObstaclePoints refers into them.
            ColliderUtils.ColliderPaths closestPointObstaclePaths = null;

            for (int i = 0; i < colliderObstaclesAfterRotation; i++) 
            {
                Collider2D obstacle = m_collisionResults [ i ];
                
                GameObject obstacleGameObject = obstacle.gameObject;

                //check the gameObject isn't ourself
                if(obstacleGameObject != gameObject)
                {
                    // Breakable platforms are only looked up when this sweep may break them.
                    AbstractInstantBreakingPlatform instantBreakingPlatform = destroyInstantBreakingPlatform ? getInstantBreakingPlatform( obstacle.gameObject ) : null;

                    ColliderUtils.ColliderPaths paths = ColliderUtils.GetColliderPathsInstance();
                    if( ColliderUtils.GetColliderPaths( obstacle , ref paths , out bool closedCollider ) )
                    {
                        bool isOneWayPlatform = (OneWayPlatformLayers.value & (1 << obstacleGameObject.layer)) > 0;

                        for (int j = 0; j < paths.Count; j++) 
                        {
                            List<Vector2> currentPath = paths.GetPath( j );

                            //look for the closest distance from the each line of collision detection to 
                            //every point on the obstacle polygon
                            if(obstacleDetection(   centerOfCollider , collisionRectangle , 
                                                    foot01WithOffset , foot02WithOffset , 
                                                    collisionLinePt1WithOffset , collisionLinePt1WithMovementAndOffset , 
                                                    collisionLinePt2WithOffset , collisionLinePt2WithMovementAndOffset ,
                                                    deltaDir , deltaMovement , currentPath , closedCollider , isOneWayPlatform , 
                                                    ignoreOneWayPlatformAsObstacle , invertObstacleSignComparison , 
													destroyInstantBreakingPlatform , instantBreakingPlatform , 
                                                    out Vector2 pointCollision , out float distanceCollision , 
													out bool isObstacle , out float slopeCollision , 
                                                    out Vector2 pointSlopeGravityDirection , 
                                                    out int segmentStartIndex , out int segmentEndIndex ) )
                            {
                                // Only a strictly nearer hit replaces the best, so the first
                                // collider found wins ties.
                                if(distanceCollision < closestObstacleDistance)
                                {
                                    collided = true;
                                    closestPointIsObstacle = isObstacle;
                                    closestPointObstacle = pointCollision;
                                    closestObstacleDistance = distanceCollision;
                                    closestPointSlopeAngle = slopeCollision;
                                    closestPointSlopeGravityDirection = pointSlopeGravityDirection;
                                    closestPointObstacleCollider = obstacle;
                                    closestPointObstaclePoints = currentPath;
                                    closestPointObstacleIsClosedCollider = closedCollider;
                                    closestPointObstacleStartIndex = segmentStartIndex;
                                    closestPointObstacleEndIndex = segmentEndIndex;

                                    // When another collider takes the lead, the previous leader's
                                    // paths go back to the pool; a later path of the same collider
                                    // shares the same instance and keeps it.
                                    if(closestPointObstaclePaths != null && closestPointObstaclePaths != paths)
                                    {
                                        Pankapu.Helper.ColliderUtils.FreeColliderPathsInstance( closestPointObstaclePaths );
                                    }

                                    closestPointObstaclePaths = paths;
                                }
                            }
                        }
                    }

                    //keep the paths of the closest obstacle alive
                    if(paths != closestPointObstaclePaths)
                    {
                        // Paths that never held the lead go back to the pool right away.
                        Pankapu.Helper.ColliderUtils.FreeColliderPathsInstance( paths );
                    }
                }
            }

            //only break if we will hit with the closest instant breaking platform
            for (int i = 0; i < m_instantBreakingPlatformCount; i++) 
            {
                // A recorded platform breaks only if the sweep reaches it before the nearest solid
                // hit.
                if(m_instantBreakingPlatformDistances[i] < closestObstacleDistance)
                {
                    m_instantBreakingPlatforms [ i ].Break();
                }
            }

            if(collided)
            {
                // The slope's downhill direction opposing the movement means walking into a rising
                // slope, which is stopped on and then walked.
                if(closestPointIsObstacle || (setSlideAsGround && Vector2.Dot( closestPointSlopeGravityDirection , deltaDir ) < 0 ) )
                {
                    collisionCollider = closestPointObstacleCollider;
                    collisionSlope = closestPointSlopeAngle;
                    collisionSlopeGravityDirection = closestPointSlopeGravityDirection;
					
                    // The offset from the collision line to the hit is the movement allowed; for a
                    // horizontal sweep it is the gap between the leading face and the hit.
                    Vector2 intersectionPlane = ((Vector2)Pankapu.Helper.Math.GetClosestPointOnLine(   (Vector3)collisionLinePt1 , (Vector3)collisionLinePt2 , 
                                                                                                       (Vector3)closestPointObstacle , false ));
                    Vector2 deltaPosition = closestPointObstacle - intersectionPlane;

                    Vector2 oldDeltaMovement = deltaMovement;
                    deltaMovement = deltaPosition;

                    // Walkable slope met while moving across gravity: it becomes the ground, and
                    // the perpendicular part is cleared because followGround supplies it.
                    if(!closestPointIsObstacle)
                    {
                        Target.SetGround( collisionCollider.gameObject , collisionCollider , 
                                        collisionSlope , collisionSlopeGravityDirection , false );
                        perpendicularDeltaMovement = Vector2.zero;

                        //compute inverse negated collision slop direction
                        Vector2 negatedClosestPointSlopeGravityDirection = -closestPointSlopeGravityDirection;
                        // Components of the uphill direction along and across the movement,
                        // reduced to unit directions. Moving (1,0) into a slope whose downhill
                        // direction is (-0.707,-0.707) gives (1,0) and (0,1), so the centre is
                        // placed half a width before the hit and half a height above it.
                        Vector2 parallelDirectionNormalized = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , deltaDir , negatedClosestPointSlopeGravityDirection , false ).normalized;
                        Vector2 perpendicularDirectionNormalized = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , new Vector2( -deltaDir.y , deltaDir.x) , negatedClosestPointSlopeGravityDirection , false ).normalized;
                        
                        Vector2 parallelAdjustment = -parallelDirectionNormalized * directionMidSize;
                        Vector2 perpendicularAdjustment = perpendicularDirectionNormalized * perpendicularDirectionMidSize;

						Vector2 position = closestPointObstacle + parallelAdjustment + perpendicularAdjustment;

                        // Movement not used to reach the slope, handed to followGround.
                        Vector2 remainingDeltaMovement = oldDeltaMovement - deltaMovement;

                        followGround( position , positionColliderBounds , 
                                        Target.Ground , Target.GroundCollider , 
                                        ref remainingDeltaMovement , ref perpendicularDeltaMovement );

                        // Total: up to the slope, then along it.
                        deltaMovement = deltaMovement + remainingDeltaMovement;
                    }

                    //destroy if possible collision points
                    Pankapu.Helper.ColliderUtils.FreeColliderPathsInstance( closestPointObstaclePaths );

                    // The pooled paths of the best collider have just been handed back.
                    return true;
                }
                else
                {
					// Slide: the centre is placed against the hit using the components of the
					// downhill direction.
					Vector2 parallelDirection = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , deltaDir , closestPointSlopeGravityDirection , false ).normalized;
					Vector2 perpendicularDirection = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , new Vector2( -deltaDir.y , deltaDir.x ) , closestPointSlopeGravityDirection , false ).normalized;
					Vector2 parallelAdjustment = -parallelDirection * directionMidSize;
					Vector2 perpendicularAdjustment = perpendicularDirection * perpendicularDirectionMidSize;
					Vector2 position = closestPointObstacle + parallelAdjustment + perpendicularAdjustment;

                    // Movement up to the contact plane; the rest is handed to slideOnSlope.
                    Vector2 intersectionPlane = Pankapu.Helper.Math.GetClosestPointOnLineV2( collisionLinePt1 , collisionLinePt2 , 
                                                                                              closestPointObstacle , false );
                    Vector2 deltaPositionOnPlane = closestPointObstacle - intersectionPlane;
                    Vector2 deltaObstacleMovement = deltaMovement - deltaPositionOnPlane;
                    Vector2 deltaPerpendicularMovement = Vector2.zero;
					
					Vector2 computedPerpendicularDirection = new Vector2( -deltaDir.y , deltaDir.x );
					// Unit direction of the slope's side across the movement, which slideOnSlope
					// treats as up.
					Vector2 perpendicularPositionForSlideOnSlope = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , computedPerpendicularDirection , closestPointSlopeGravityDirection , false ).normalized;
					
                    bool slideCollided = slideOnSlope(  position , positionColliderBounds , directionSize , perpendicularDirectionSize , 
                                                        closestPointObstacleStartIndex , closestPointObstacleEndIndex , closestPointSlopeGravityDirection , perpendicularPositionForSlideOnSlope , 
                                                        closestPointObstacleCollider , closestPointObstaclePoints , 
                                                        closestPointObstacleIsClosedCollider , ignoreOneWayPlatformAsObstacle , invertObstacleSignComparison , deltaDir ,
                                                        ref deltaObstacleMovement , ref deltaPerpendicularMovement , detectionMethod , 
                                                        out Collider2D slideCollider , out float slideSlope , out Vector2 slideSlopeGravityDirection );

                    // Total: up to the plane, then whatever the slide allowed.
                    deltaMovement = deltaPositionOnPlane + deltaObstacleMovement;

                    //update vertical delta movement
                    //Check against line 1 to perpendicular
                    Vector2 deltaClosestPointAndLineCollisionPt1 = closestPointObstacle - perpendicularCollisionPt1;
					//Check against line 2 to perpendicular
                    Vector2 deltaClosestPointAndLineCollisionPt2 = closestPointObstacle - perpendicularCollisionPt2;
					//choose the best distance
                    Vector2 verticalCollisionPoint = deltaClosestPointAndLineCollisionPt1.sqrMagnitude < deltaClosestPointAndLineCollisionPt2.sqrMagnitude ? 
													perpendicularCollisionPt1 : perpendicularCollisionPt2;
                    // Perpendicular correction: the face corner nearer the hit is projected onto
                    // the line through the hit along the movement, and that offset is added to the
                    // slide's own perpendicular movement.
                    Vector2 verticalClosestPoint = Pankapu.Helper.Math.GetClosestPointOnLineV2( closestPointObstacle , closestPointObstacle + deltaDir , 
																								verticalCollisionPoint , false );
                    Vector2 deltaVerticalCollisionPointAndVerticalClosestPoint = verticalClosestPoint - verticalCollisionPoint;
                    Vector2 verticalAdjustMovement = deltaPerpendicularMovement + deltaVerticalCollisionPointAndVerticalClosestPoint;
                    Vector2 verticalAdjustMovementPositionDir = verticalAdjustMovement.normalized;
					
                    // On any later detection of the step the correction replaces the perpendicular
                    // part; on the first detection only when it points against the current part or
                    // is longer.
                    if( !firstCollisionDetection || Vector2.Dot( verticalAdjustMovementPositionDir , perpendiculaDir ) < 0 ||
						verticalAdjustMovement.sqrMagnitude > perpendicularDeltaMovement.sqrMagnitude )
                    {
                        perpendicularDeltaMovement = verticalAdjustMovement;
                    }
                    
                    if( slideCollided )
                    {
                        collisionCollider = slideCollider;
                        collisionSlope = slideSlope;
                        collisionSlopeGravityDirection = slideSlopeGravityDirection;
                    }
                    else
                    {
                        collisionCollider = null;
                        collisionSlope = 0;
                        collisionSlopeGravityDirection = Vector2.zero;
                    }

                    Pankapu.Helper.ColliderUtils.FreeColliderPathsInstance( closestPointObstaclePaths );

                    // A slide reports a collision only if slideOnSlope was stopped by something; a
                    // free slide returns false.
                    return slideCollided;
                }
            }

            // No hit at all: nothing is reported and the movement is untouched.
            collisionCollider = null;
            collisionSlope = 0;
            collisionSlopeGravityDirection = Vector2.zero;
            
            return false;
        }
        
        /// <summary>
        /// Finds the nearest hit on one path. Only segments crossing the rectangle count; each is
        /// turned to point along the movement, one-way segments count only with the feet above
        /// them, and the slope test, inverted for vertical sweeps, marks each as obstacle or not.
        /// Obstacles always count, other segments only when their line meets the movement line
        /// ahead of the centre. Distances come from getClosestPoint; breakable platforms that agree
        /// to break are recorded instead of hit, and an obstacle takes over an earlier hit at the
        /// same distance.
        /// </summary>
        private bool obstacleDetection( Vector2 centerOfCollider , Rect collisionRectangle , 
                                        Vector2 foot01WithOffset , Vector2 foot02WithOffset , 
                                        Vector2 collisionLinePt1WithOffset , Vector2 collisionLinePt1WithMovementAndOffset , 
                                        Vector2 collisionLinePt2WithOffset , Vector2 collisionLinePt2WithMovementAndOffset , 
                                        Vector2 deltaMovementDirection , Vector2 deltaMovement , List<Vector2> points , 
                                        bool closedCollider , bool oneWayPlatform , bool ignoreOneWayPlatformAsObstacle , 
                                        bool invertObstacleSignComparison , bool destroyInstantBreakingPlatform , 
                                        AbstractInstantBreakingPlatform instantBreakingPlatform , 
                                        out Vector2 result , out float distance , out bool closestPointIsObstacle , out float slope ,
                                        out Vector2 slopeGravityDirection , out int startIndex , out int endIndex )
        {
            // A closed path also tests the segment from the last point back to point 0.
            int directionIndex = closedCollider ? points.Count : points.Count-1;
            bool foundClosestPoint = false;
            result = Vector2.zero;
            distance = Mathf.Infinity;
            closestPointIsObstacle = false;
            slope = 0;
            slopeGravityDirection = Vector2.zero;
            startIndex = -1;
            endIndex = -1;

            for (int i = 0; i < directionIndex; i++) 
            {
                //get start and end points of the segment
                Vector2 currentPath01 = points [ i ];
                int next = i + 1;
                if(closedCollider && next == directionIndex)
                {
                    next = 0;
                }

                Vector2 currentPath02 = points [ next ];

                //   segment check   //
                if( currentPath01 != currentPath02 && Pankapu.Helper.Math.LineIntersectsRect( currentPath01 , currentPath02 , collisionRectangle ) )
                {
                    //get segment
                    Vector2 possibleHitNormal = currentPath02 - currentPath01;
                    Vector2 possibleHitNormalDirection = possibleHitNormal.normalized;

                    //adjust segment orientation
                    int adjustedStartIndex = i;
                    int adjustedEndIndex = next;

                    float angleBetweenSegmentAndDeltaDirection = Vector2.Dot( possibleHitNormalDirection , deltaMovementDirection );
                    // Segment turned to point along the movement, with its indices swapped to
                    // match, so slideOnSlope walks forward from it.
                    if( angleBetweenSegmentAndDeltaDirection < 0 )
                    {
                        possibleHitNormal = -possibleHitNormal;
                        possibleHitNormalDirection = -possibleHitNormalDirection;
                        adjustedStartIndex = next;
                        adjustedEndIndex = i;
                    }

                    bool abovePlatform = !oneWayPlatform;
                    if( oneWayPlatform )
                    {
                        //one way platforms only collide when we are above them
                        abovePlatform = checkIfAbovePlatform( currentPath01 , currentPath02 , foot01WithOffset , foot02WithOffset );
                    }

                    if(abovePlatform)
                    {
                        float segmentSlopeAngle = Pankapu.Helper.Math.AngleBetweenLine( GravityPerpendicularDirection , possibleHitNormal );
                        // Horizontal sweeps treat steep segments as obstacles, vertical sweeps
                        // flat enough ones.
                        bool isObstacle = checkIfAngleIsObstacle( invertObstacleSignComparison , segmentSlopeAngle );

                        // A one-way obstacle is skipped when the caller ignores one-way platforms
                        // as obstacles.
                        if( !oneWayPlatform || !isObstacle || !ignoreOneWayPlatformAsObstacle )
                        {
                            bool wasObstacle = isObstacle;

                            //a walkable segment is still met when it crosses the movement line from the center of collider
                            Vector2 distance1Intersection;
                            // A non-obstacle segment is still hit when its line meets the movement
                            // line from the centre ahead of the centre.
                            if(!isObstacle && Pankapu.Helper.Math.LinesIntersection(    currentPath01 , currentPath02 , centerOfCollider , 
                                                                                        centerOfCollider + deltaMovementDirection , 
                                                                                        false , out distance1Intersection ) )
                            {
                                Vector2 deltaIntersectionSegment = distance1Intersection - centerOfCollider;
                                Vector2 norDelta = deltaIntersectionSegment.normalized;
                                float dotNorDelta = Vector2.Dot( norDelta , deltaMovementDirection );

                                if(dotNorDelta > 0)
                                    wasObstacle = true;
                            }

                            if( wasObstacle )
                            {
                                Vector2 closestPointCollision;
                                float distance01WithAdjust;
                                getClosestPoint(    collisionLinePt1WithOffset , collisionLinePt1WithMovementAndOffset , 
                                                    collisionLinePt2WithOffset , collisionLinePt2WithMovementAndOffset , 
                                                    currentPath01 , currentPath02 , out closestPointCollision , 
                                                    out distance01WithAdjust );

                                // A breakable platform whose CheckBreak agrees is recorded, at
                                // most five per call, and is not taken as the hit.
                                if( destroyInstantBreakingPlatform && instantBreakingPlatform && instantBreakingPlatform.CheckBreak( Target ) )
                                {
                                    // Created on first use.
                                    if( m_instantBreakingPlatforms == null )
                                    {
                                        m_instantBreakingPlatforms = new AbstractInstantBreakingPlatform[maxBreakingPlatformCount];
                                        m_instantBreakingPlatformDistances = new float[maxBreakingPlatformCount];
                                    }

                                    if( m_instantBreakingPlatformCount < maxBreakingPlatformCount )
                                    {
                                        m_instantBreakingPlatforms [ m_instantBreakingPlatformCount ] = instantBreakingPlatform;
                                        m_instantBreakingPlatformDistances [ m_instantBreakingPlatformCount ] = distance01WithAdjust;
                                        m_instantBreakingPlatformCount++;
                                    }
                                }
                                else if( (isObstacle && distance01WithAdjust <= distance) || distance01WithAdjust < distance )
                                {
                                    // Obstacles replace a hit at equal distance, other segments
                                    // only a strictly farther one.
                                    foundClosestPoint = true;
                                    closestPointIsObstacle = isObstacle;
                                    result = closestPointCollision;
                                    distance = distance01WithAdjust;
                                    slope = segmentSlopeAngle;
                                    // Downhill direction of the hit segment, turned to point along
                                    // gravity.
                                    slopeGravityDirection = Vector2.Dot( possibleHitNormalDirection , GravityDirection ) > 0 ? 
                                                                possibleHitNormalDirection : 
                                                                -possibleHitNormalDirection;
                                    startIndex = adjustedStartIndex;
                                    endIndex = adjustedEndIndex;
                                }
                            }
                        }
                    }
                }
            }

            return foundClosestPoint;
        }

        /// <summary>
        /// Slides the collider along the path it hit, starting at the hit segment and walking in
        /// the movement direction like followGround, with slopeDirectionPerpendicular as up.
        /// Walkable segments keep the feet on the path and check for colliders in the way, a steep
        /// segment ends the slide against it, and a path that turns away or ends behind the moved
        /// feet sends the rest of the movement through detectionMethod from the end point. Returns
        /// whether anything stopped it, with that collider and slope.
        /// </summary>
        private bool slideOnSlope(  Vector2 centerOfCollider , Bounds positionColliderBounds , 
                                    float directionSize , float perpendicularSize ,
                                    int slopeStartPointIndex , int slopeEndPointIndex , 
                                    Vector2 slopeDirection , Vector2 slopeDirectionPerpendicular , 
                                    Collider2D collider , List<Vector2> colliderPoints , bool closedCollider , 
                                    bool ignoreOneWayPlatform , bool invertObstacleSignComparison , 
                                    Vector2 deltaMovementDirection , ref Vector2 deltaMovement , 
                                    ref Vector2 perpendicularDeltaMovement , 
                                    detectionDelegate detectionMethod , out Collider2D collisionCollider , out float collisionSlope , 
                                    out Vector2 collisionSlopeGravityDirection )
        {
            bool foundClosestPoint = false;
            collisionCollider = null;
            collisionSlope = 0;
            collisionSlopeGravityDirection = Vector2.zero;

            // Feet lie on the side opposite the perpendicular: centre (0,0), perpendicular (0,1),
            // size 2 across, size 1 along and movement (1,0) put the back foot at (-0.5,-1) and
            // the front foot at (0.5,-1).
            Vector2 pointsOffset = slopeDirectionPerpendicular * perpendicularSize * 0.5f;
            Vector2 directionOffset = deltaMovementDirection * directionSize * 0.5f;
            Vector2 backFootPosition = centerOfCollider - directionOffset - pointsOffset;
            Vector2 frontFootPosition = centerOfCollider + directionOffset - pointsOffset;
            Vector2 backFootPositionWithMovement = backFootPosition + deltaMovement;
			Vector2 frontFootPositionWithMovement = frontFootPosition + deltaMovement;

            //determine direction
            int step = slopeEndPointIndex - slopeStartPointIndex;
            // Wrap handling as in followGround: with 6 points, start 5 and end 0 become a step of
            // +1.
            if(closedCollider)
            {
                if(step < -1)
                    step = 1;
                else if(step > 1)
                    step = -1;
            }

            int planeDirectionStartPointIndex = slopeStartPointIndex;
            int planeDirectionEndPointIndex = slopeEndPointIndex;
            Vector2 segmentStartPoint = colliderPoints[ slopeStartPointIndex ];
            Vector2 segmentEndPoint = colliderPoints[ slopeEndPointIndex ];
            // Same role as in followGround: true while walkable segments still lie under the
            // movement.
            bool firstCollisionDetection = true;

            bool reachedTheEnd = false;
            Vector2 pointObstacle = Vector2.zero;

            // Visits every segment at most once.
            int maxTries = closedCollider ? colliderPoints.Count : colliderPoints.Count-1;
            for (int i = 0; i < maxTries; i++) 
            {
                Vector2 pt01 = colliderPoints[ planeDirectionStartPointIndex ];
                Vector2 pt02 = colliderPoints[ planeDirectionEndPointIndex ];


                //check segment
                if( pt01 != pt02 )
                {
					Vector2 segment = pt02 - pt01;
					Vector2 segmentDirection = segment.normalized;

					// Component of the segment along the perpendicular as a unit direction; a
					// segment that does not rise toward the perpendicular side, one exactly along
					// the movement included, ends the walk with pt01 as the end point.
					Vector2 segmentDirectionToPerpendicular = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , 
																											slopeDirectionPerpendicular , 
																											segmentDirection , 
																											false ).normalized;

					//compare angle
					if( Vector2.Dot(segmentDirectionToPerpendicular , slopeDirectionPerpendicular) > 0 )
					{
						//compute slope angle
						float slopeAngle = Pankapu.Helper.Math.AngleBetweenLine( GravityPerpendicularDirection , segment );

						//check if segment is an obstacle
						if( !checkIfAngleIsObstacle( invertObstacleSignComparison , slopeAngle ) )
						{
							//used to compute delta movement
							if( firstCollisionDetection )
							{
								// Other colliders in the way: a hit sets the outs and shortens
								// deltaMovement, and the feet adjustment below then uses the
								// shortened movement.
								if( followSlopeObstacleDetection(   collider.gameObject , directionSize , perpendicularSize , 
                                                                    pt01 , pt02 , segment , segmentDirection , segmentDirectionToPerpendicular , 
                                                                    backFootPosition , frontFootPosition , 
                                                                    backFootPositionWithMovement , frontFootPositionWithMovement , 
                                                                    ignoreOneWayPlatform , invertObstacleSignComparison , 
                                                                    deltaMovementDirection , ref deltaMovement , 
                                                                    out Collider2D slopeObstacleCollider , out float slopeObstacleSlope , 
                                                                    out Vector2 slopeObstacleSlopeGravityDirection ) )
								{
                                    foundClosestPoint = true;
                                    collisionCollider = slopeObstacleCollider;
                                    collisionSlope = slopeObstacleSlope;
                                    collisionSlopeGravityDirection = slopeObstacleSlopeGravityDirection;
								}

								//cast offsets to an infinite line, if the distance is greater, lines are not parallel
								Vector2 frontFootPositionWithDeltaMovement = frontFootPosition + deltaMovement;
								// The moved front foot is dropped along the perpendicular onto the
								// segment's line and then kept between pt01 and pt02.
								Vector2 projectedPointOnLine;
								Pankapu.Helper.Math.LinesIntersection( pt01 , pt02 , 
																		frontFootPositionWithDeltaMovement , frontFootPositionWithDeltaMovement + slopeDirectionPerpendicular , 
																		false , out projectedPointOnLine );

                                Vector2 deltaProjectedFromSegment = projectedPointOnLine - pt01;
                                Vector2 directionDeltaFromSegment = deltaProjectedFromSegment.normalized;

                                //greater than 90 degres, just use the first point
                                if(Vector2.Dot( directionDeltaFromSegment , deltaMovementDirection ) < 0)
                                    projectedPointOnLine = pt01;
                                //lower than 90 degres and distance greater than given line, update
								else if(deltaProjectedFromSegment.sqrMagnitude > segment.sqrMagnitude)
                                    projectedPointOnLine = pt02;

                                //project the given intersection point to the feet line, get the distance to it
                                Vector2 closestPointOnLinePt0102 = Pankapu.Helper.Math.GetClosestPointOnLineV2(   frontFootPosition , backFootPosition , 
                                                                                                                projectedPointOnLine , false );

                                // Perpendicular movement that puts the feet line on the kept
                                // point.
                                perpendicularDeltaMovement = projectedPointOnLine - closestPointOnLinePt0102;

                                //check if we should stop
                                Vector2 deltaPointOnLine01012 = frontFootPosition + deltaMovement - pt02;
                                // If the moved front foot has not passed pt02, the movement ends
                                // on this segment.
                                Vector2 directionDeltaPointOnLine01012 = deltaPointOnLine01012.normalized;

                                //or if there is no more space to move
                                if( Vector2.Dot( directionDeltaPointOnLine01012 , deltaMovementDirection ) <= 0 )
                                    firstCollisionDetection = false;

                                segmentStartPoint = pt01;
                                segmentEndPoint = pt02;
                            }
						}
						else
						{
							//get closest intersection between segment and delta movement
							Vector2 intersectionPlane01;

                            //from down to up
							if( Vector2.Dot( segmentDirection , deltaMovementDirection ) > 0 )
                            {
                                // Steep segment running along the movement: the slide stops at
                                // pt01.
                                intersectionPlane01 = pt01;
                            }
							//from up to down
							else
							{
                                // Otherwise the last walkable segment, shifted by the collider
                                // thickness against the perpendicular, is intersected with the
                                // steep segment's line.
                                Vector2 perpendicularOffset = -slopeDirectionPerpendicular * perpendicularSize;
                                Pankapu.Helper.Math.LinesIntersection(  segmentStartPoint + perpendicularOffset , 
                                                                        segmentEndPoint + perpendicularOffset ,
                                                                        pt01 , pt02 , false , out intersectionPlane01 );
                            }

							//check which is the adjustment vertex to be used between back position and front position
							Vector2 keyPosition = (Vector2)Pankapu.Helper.Math.GetClosestPointOnLine(   frontFootPosition , frontFootPosition + slopeDirectionPerpendicular , 
                                                                                                        (Vector3)intersectionPlane01 , false );
							// Offset measured from the line through the front foot along the
							// perpendicular.
							Vector2 deltaPositionOnPlane = intersectionPlane01 - keyPosition;

                            // The movement is cut only when the stop point is nearer than the
                            // movement.
                            if(deltaPositionOnPlane.sqrMagnitude < deltaMovement.sqrMagnitude)
                            {
								deltaMovement = deltaPositionOnPlane;

								foundClosestPoint = true;
								collisionCollider = collider;
								collisionSlope = slopeAngle;
								collisionSlopeGravityDirection = segmentDirection;
							}
							break;
						}
					}
                    else
                    {
                        // The path turns away from the perpendicular side, so the slide reaches
                        // the end at pt01.
                        reachedTheEnd = true;
                        pointObstacle = pt01;
                        break;
                    }
				}

				//check next point
				planeDirectionStartPointIndex+= step;
				// On an open path, running the start index off either end stops the walk without
				// an end point.
				if(planeDirectionStartPointIndex == colliderPoints.Count)
				{
					if(!closedCollider)
						break;
					else
						planeDirectionStartPointIndex = 0;
				}

				if(planeDirectionStartPointIndex < 0)
				{
					if(!closedCollider)
						break;
					else
						planeDirectionStartPointIndex = colliderPoints.Count - 1;
				}

				planeDirectionEndPointIndex+= step;
				if(planeDirectionEndPointIndex == colliderPoints.Count)
				{
					if(!closedCollider)
					{
						// The open path ended: pt02 counts as the end only if it lies behind the
						// moved back foot along the movement, meaning the feet are carried past
						// it.
						Vector2 closestPointDirectionUpPt = Pankapu.Helper.Math.GetClosestPointOnLineV2( backFootPositionWithMovement , frontFootPositionWithMovement , pt02 , false );
						Vector2 deltaUpPlaneDirectionBetwenCurrentPt02UpPlane = closestPointDirectionUpPt - backFootPositionWithMovement;
						Vector2 deltaUpPlaneDirectionNormalized = deltaUpPlaneDirectionBetwenCurrentPt02UpPlane.normalized;
						float dotDeltaUpPlaneDeltaMovement = Vector2.Dot( deltaUpPlaneDirectionNormalized , deltaMovementDirection );

						if(dotDeltaUpPlaneDeltaMovement < 0)
						{
							reachedTheEnd = true;
							pointObstacle = pt02;
						}
						break;
					}
					else
						planeDirectionEndPointIndex = 0;
				}

				if(planeDirectionEndPointIndex < 0)
				{
					if(!closedCollider)
					{
						// Same end test when walking toward index 0.
						Vector2 closestPointDirectionUpPt = Pankapu.Helper.Math.GetClosestPointOnLineV2( backFootPositionWithMovement , frontFootPositionWithMovement , pt02 , false );
						Vector2 deltaUpPlaneDirectionBetwenCurrentPt02UpPlane = closestPointDirectionUpPt - backFootPositionWithMovement;
						Vector2 deltaUpPlaneDirectionNormalized = deltaUpPlaneDirectionBetwenCurrentPt02UpPlane.normalized;
						float dotDeltaUpPlaneDeltaMovement = Vector2.Dot( deltaUpPlaneDirectionNormalized , deltaMovementDirection );

						if(dotDeltaUpPlaneDeltaMovement < 0)
						{
							reachedTheEnd = true;
							pointObstacle = pt02;
						}

						break;
					}
					else
						planeDirectionEndPointIndex = colliderPoints.Count - 1;
				}
			}
                 
            // From the end point the centre is placed half a size past it along the movement and
            // half the thickness toward the perpendicular: end (2,0), perpendicular (0,1),
            // thickness 2, length 1 and movement (1,0) give (2.5,1).
            if(reachedTheEnd)
            {
                //when we reached the end, do a detection from the end of the slope
                Vector2 offsetDirection = deltaMovementDirection * directionSize * 0.5f;
                Vector2 position = pointObstacle + slopeDirectionPerpendicular * perpendicularSize * 0.5f + offsetDirection;

                // Movement needed to reach that placement along the movement line.
                Vector2 keyPositionFrontPlane = Pankapu.Helper.Math.GetClosestPointOnLineV2( centerOfCollider , centerOfCollider + deltaMovementDirection , position , false );
                Vector2 deltaPositionBetwenCenterOfColliderAndCurrentPosition = keyPositionFrontPlane - centerOfCollider;

                //check if has space to move, if not, compute adjustment by collision detection
                if( deltaPositionBetwenCenterOfColliderAndCurrentPosition.sqrMagnitude < deltaMovement.sqrMagnitude )
                {
                    //adjust the horizontal movement by this time
                    Vector2 horizontalDeltaMovementAdjustment = deltaMovement - deltaPositionBetwenCenterOfColliderAndCurrentPosition;

                    //do a normal collision test from this position with the provided vertical movement
                    Vector2 verticalAdjustment = Vector2.zero;

                    // Movement beyond the placement runs through the caller's own detection method
                    // from there, with no perpendicular shift and not as the first detection; its
                    // results are added to the totals.
                    foundClosestPoint = detectionMethod(    position , positionColliderBounds ,
                                                            ref horizontalDeltaMovementAdjustment , ref verticalAdjustment , 
                                                            false , false ,
                                                            out Collider2D endCollider , out float endSlope , 
                                                            out Vector2 endSlopeGravityDirection );

                    deltaMovement = deltaPositionBetwenCenterOfColliderAndCurrentPosition + 
                                    horizontalDeltaMovementAdjustment;

                    perpendicularDeltaMovement = 
                        perpendicularDeltaMovement + 
                        verticalAdjustment;

                    if(foundClosestPoint)
                    {
                        collisionCollider = endCollider;
                        collisionSlope = endSlope;
                        collisionSlopeGravityDirection = endSlopeGravityDirection;
                    }
                }
            }
            
            return foundClosestPoint;
        }
        
        /// <summary>
        /// Looks for colliders, other than this object and the slope's own, in the area the
        /// collider covers while moving along one slope segment. The rectangle spans from a back
        /// corner to a front corner lifted by the collider thickness; the overload measures each
        /// path, and the nearest hit replaces deltaMovement by the offset from the front foot's
        /// perpendicular line to it.
        /// </summary>
        private bool followSlopeObstacleDetection(  GameObject ignoredGameObject , float directionSize , float perpendicularSize , 
                                                    Vector2 slopePt1 , Vector2 slopePt2 , 
                                                    Vector2 slopeOffset , Vector2 slopeDirection , Vector2 slopeDirectionPerpendicular , 
                                                    Vector2 initialBackPosition , Vector2 initialFrontPosition , 
                                                    Vector2 targetBackPosition , Vector2 targetFrontPosition , 
                                                    bool ignoreOneWayPlatform , bool invertObstacleSignComparison , 
                                                    Vector2 deltaMovementDirection , ref Vector2 deltaMovement , 
                                                    out Collider2D collisionCollider , out float collisionSlope , 
                                                    out Vector2 collisionSlopeGravityDirection )
        {
            //get rectangle collider 
            Rect detectionRectangle;
            {
                detectionRectangle = new Rect();

                //get target positions
                Vector2 targetA;
                {
                    // Back corner: one collider length behind pt1 when that lies ahead of the back
                    // foot along the slope, otherwise the back foot itself.
                    Vector2 newBackPosition = slopePt1 - deltaMovementDirection * directionSize;
                    Vector2 newBackPositionDelta = newBackPosition - initialBackPosition;
                    Vector2 newBackPositionDeltaWithoutMovement = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , deltaMovementDirection , newBackPositionDelta , false );
                    Vector2 newBackPositionDeltaWithoutMovementNormalized = newBackPositionDeltaWithoutMovement.normalized;

                    targetA = Vector2.Dot( newBackPositionDeltaWithoutMovementNormalized , slopeDirection ) > 0 ?
                                newBackPosition :
                                initialBackPosition;
                }

                Vector2 targetB;
                {
                    Vector2 intersectionWithPointDownSlopeAndTargetFrontPositionWithFreedomTowardsPerpendicularDirection;
                    // Front corner: the moved front foot dropped along the perpendicular onto the
                    // slope line and kept between pt1 and pt2, or one collider length past pt2
                    // when that lies behind the kept point along the slope; then lifted by the
                    // thickness.
                    Pankapu.Helper.Math.LinesIntersection( slopePt1 , slopePt2 , 
                                                            targetFrontPosition , 
                                                            targetFrontPosition + slopeDirectionPerpendicular , 
                                                            false , out intersectionWithPointDownSlopeAndTargetFrontPositionWithFreedomTowardsPerpendicularDirection );
                
                    Vector2 intersectionDelta = intersectionWithPointDownSlopeAndTargetFrontPositionWithFreedomTowardsPerpendicularDirection - slopePt1;
                    Vector2 intersectionDeltaNormalized = intersectionDelta.normalized;

                    if( Vector2.Dot(intersectionDeltaNormalized , deltaMovementDirection ) < 0 )
                        intersectionWithPointDownSlopeAndTargetFrontPositionWithFreedomTowardsPerpendicularDirection = slopePt1;
                    else if(intersectionDelta.sqrMagnitude > slopeOffset.sqrMagnitude)
                        intersectionWithPointDownSlopeAndTargetFrontPositionWithFreedomTowardsPerpendicularDirection = slopePt2;

                    Vector2 newBackPosition = slopePt2 + deltaMovementDirection * directionSize;
                    Vector2 newBackPositionDelta = newBackPosition - intersectionWithPointDownSlopeAndTargetFrontPositionWithFreedomTowardsPerpendicularDirection;
                    Vector2 newBackPositionDeltaWithoutMovement = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , deltaMovementDirection , newBackPositionDelta , false );
                    Vector2 newBackPositionDeltaWithoutMovementNormalized = newBackPositionDeltaWithoutMovement.normalized;

                    targetB = Vector2.Dot( newBackPositionDeltaWithoutMovementNormalized , slopeDirection ) < 0 ?
                                newBackPosition :
                                intersectionWithPointDownSlopeAndTargetFrontPositionWithFreedomTowardsPerpendicularDirection;
                    targetB = targetB + slopeDirectionPerpendicular * perpendicularSize;
                }

                //set collider boundaries
                detectionRectangle.xMin = Mathf.Min( targetA.x , targetB.x );
                // Corners sorted so the rectangle is valid whichever way the slope runs.
                detectionRectangle.xMax = Mathf.Max( targetA.x , targetB.x );
                detectionRectangle.yMin = Mathf.Min( targetA.y , targetB.y );
                detectionRectangle.yMax = Mathf.Max( targetA.y , targetB.y );
            }

            //get all rotated box collided
            int colliderObstaclesAfterRotation = Physics2D.OverlapAreaNonAlloc( detectionRectangle.min , detectionRectangle.max , 
                                                                                m_collisionResults , ignoreOneWayPlatform ? PlatformLayers : m_allLayers );

            bool collided = false;
            float closestDistance = float.PositiveInfinity;
            Vector2 closestPositioncollided = Vector2.zero;
            float closestSlope = 0;
            Vector2 closestSlopeGravityDirection = Vector2.zero;
            Collider2D closestCollider = null;

            for (int i = 0; i < colliderObstaclesAfterRotation; i++) 
            {
                Collider2D obstacle = m_collisionResults [ i ];
                
                GameObject obstacleGameObject = obstacle.gameObject;

                //check the gameObject isn't ourself, and the one we are projecting from
                if(obstacleGameObject != gameObject && obstacleGameObject != ignoredGameObject)
                {
                    // This object and the slope collider are skipped; the slope itself is walked,
                    // not hit.
                    ColliderUtils.ColliderPaths paths = ColliderUtils.GetColliderPathsInstance();
                    if( ColliderUtils.GetColliderPaths( obstacle , ref paths , out bool closedCollider ) )
                    {
                        bool isOneWayPlatform = (OneWayPlatformLayers.value & (1 << obstacleGameObject.layer) ) > 0;

                        for (int j = 0; j < paths.Count; j++) 
                        {
                            List<Vector2> currentPath = paths.GetPath( j );

                            //look for the closest distance from the each line of collision detection to 
                            //every point on the obstacle polygon
                            if( followSlopeObstacleDetection(   detectionRectangle , 
                                                                perpendicularSize , 
                                                                slopePt1 , slopePt2 , 
                                                                slopeDirection , slopeDirectionPerpendicular ,
                                                                initialFrontPosition , 
                                                                currentPath , 
                                                                closedCollider , isOneWayPlatform , 
                                                                invertObstacleSignComparison , deltaMovementDirection , 
                                                                ref deltaMovement , 
                                                                out Vector2 pointResult , out float closestCollidingDistance , out float collidingSlope , 
                                                                out Vector2 collidingSlopeGravityDirection  ) )
                            {
                                //check for smaller distance
                                if( closestCollidingDistance < closestDistance )
                                {
                                    // Only a strictly nearer hit replaces the best.
                                    collided = true;
                                    closestDistance = closestCollidingDistance;
                                    closestPositioncollided = pointResult;
                                    closestCollider = obstacle;
                                    closestSlope = collidingSlope;
                                    closestSlopeGravityDirection = collidingSlopeGravityDirection;
                                }
                            }
                        }
                    }

                    // Every collider's paths go back to the pool.
                    Pankapu.Helper.ColliderUtils.FreeColliderPathsInstance( paths );
                }
            }

            //compute stuff only if collided
            if(collided)
            {
                // The front foot's perpendicular line gives the reference for the allowed
                // movement.
                Vector2 intersectionOfPositionAndFrontPerpendicularDirection = (Vector2)Pankapu.Helper.Math.GetClosestPointOnLine(   initialFrontPosition , 
                                                                                                                                    initialFrontPosition + slopeDirectionPerpendicular , 
                                                                                                                                    closestPositioncollided , false );
                
                Vector2 distanceIntersectionPointToClosestPositionCollided = closestPositioncollided - intersectionOfPositionAndFrontPerpendicularDirection;
                deltaMovement = distanceIntersectionPointToClosestPositionCollided;

                collisionCollider = closestCollider;
                collisionSlope = closestSlope;
                collisionSlopeGravityDirection = closestSlopeGravityDirection;
            }
            else
            {
                collisionCollider = null;
                collisionSlope = 0;
                collisionSlopeGravityDirection = Vector2.zero;
            }
                
            return collided;
        }

        /// <summary>
        /// Measures one path against the slope sweep. Segments crossing the rectangle are turned to
        /// point against the perpendicular, one-way segments count only when the front foot is
        /// above them, and only segments the slope test marks as obstacles can block. Each meets
        /// the slope line, shifted by the thickness when the segment leans back against the
        /// movement; the point, kept on the segment, blocks when it lies within the thickness of
        /// the slope, and the nearest by distance from the front foot's line wins.
        /// </summary>
        private bool followSlopeObstacleDetection(  Rect collisionRectangle , float perpendicularSize , 
                                                    Vector2 slopePt1 , Vector2 slopePt2 , 
                                                    Vector2 slopeOffsetDirection , Vector2 slopeDirectionPerpendicular , 
                                                    Vector2 initialFrontPosition , List<Vector2> points , 
                                                    bool closedCollider , bool oneWayPlatform , bool invertObstacleSignComparison , 
                                                    Vector2 deltaMovementDirection , ref Vector2 deltaMovement , 
                                                    out Vector2 result , out float distance , out float collisionSlopeAngle , 
                                                    out Vector2 collisionSlopeGravityDirection )
        {
            // A closed path also tests the segment from the last point back to point 0.
            int maxTries = closedCollider ? points.Count : points.Count - 1;
            bool foundClosestPoint = false;
            result = Vector2.zero;
            distance = float.PositiveInfinity;
            collisionSlopeAngle = 0;
            collisionSlopeGravityDirection = Vector2.zero;

            for (int i = 0; i < maxTries; i++) 
            {
                //get start and end points of the segment
                Vector2 pt01 = points [ i ];
                int next = i + 1;
                if(closedCollider && next == maxTries)
                    next = 0;

                Vector2 pt02 = points [ next ];

                if( pt01 != pt02 && Pankapu.Helper.Math.LineIntersectsRect( pt01 , pt02 , collisionRectangle ) )
                {
                    Vector2 segment = pt02 - pt01;
                    Vector2 segmentDirection = segment.normalized;

                    //orient the segment against the slope perpendicular direction
                    Vector2 leadingPoint = pt02;
                    Vector2 trailingPoint = pt01;
                    // Segment turned to point against the perpendicular, with its leading and
                    // trailing ends named to match.
                    if( Vector2.Dot( segmentDirection , slopeDirectionPerpendicular ) > 0 )
                    {
                        segmentDirection = -segmentDirection;
                        leadingPoint = pt01;
                        trailingPoint = pt02;
                    }

                    bool abovePlatform = !oneWayPlatform;
                    if( oneWayPlatform )
                    {
                        // One-way segments count only if both ends, dropped along gravity from
                        // their projections onto the front foot's line, lie at or along gravity
                        // from it; ends outside that line's span are used as they are.
                        bool onSegment;
                        Vector2 closestPoint01 = Pankapu.Helper.Math.GetClosestPointOnSegment( initialFrontPosition , initialFrontPosition + slopeDirectionPerpendicular , pt01 , out onSegment );
                        Vector2 intersectionPlane01;
                        if( onSegment )
                            Pankapu.Helper.Math.LinesIntersection( pt01 , pt02 , closestPoint01 , closestPoint01 + GravityDirection , false , out intersectionPlane01 );
                        else
                            intersectionPlane01 = pt01;

                        Vector2 closestPoint02 = Pankapu.Helper.Math.GetClosestPointOnSegment( initialFrontPosition , initialFrontPosition + slopeDirectionPerpendicular , pt02 , out onSegment );
                        Vector2 intersectionPlane02;
                        if( onSegment )
                            Pankapu.Helper.Math.LinesIntersection( pt01 , pt02 , closestPoint02 , closestPoint02 + GravityDirection , false , out intersectionPlane02 );
                        else
                            intersectionPlane02 = pt02;

                        Vector2 delta01 = intersectionPlane01 - closestPoint01;
                        Vector2 delta02 = intersectionPlane02 - closestPoint02;
                        Vector2 delta01Normalized = delta01.normalized;
                        Vector2 delta02Normalized = delta02.normalized;

                        if( Vector2.Dot( delta01Normalized , GravityDirection ) >= 0 && Vector2.Dot( delta02Normalized , GravityDirection ) >= 0 )
                            abovePlatform = true;
                    }

                    if( abovePlatform )
                    {
                        float segmentSlopeAngle = Pankapu.Helper.Math.AngleBetweenLine( segmentDirection , GravityPerpendicularDirection );
                        if( checkIfAngleIsObstacle( invertObstacleSignComparison , segmentSlopeAngle ) )
                        {
                            Vector2 slopeLinePt1 , slopeLinePt2;
                            // Segments leaning back against the movement are met by the slope line
                            // shifted along them by the thickness; others by the slope line
                            // itself.
                            if( Vector2.Dot( segmentDirection , deltaMovementDirection ) <= 0 )
                            {
                                slopeLinePt1 = slopePt1 + segmentDirection * perpendicularSize;
                                slopeLinePt2 = slopePt2 + segmentDirection * perpendicularSize;
                            }
                            else
                            {
                                slopeLinePt1 = slopePt1;
                                slopeLinePt2 = slopePt2;
                            }

                            Vector2 collisionPoint;
                            if( Pankapu.Helper.Math.LinesIntersection( pt01 , pt02 , slopeLinePt1 , slopeLinePt2 , false , out collisionPoint ) )
                            {
                                //keep the point inside the segment
                                Vector2 deltaFromLeadingPoint = collisionPoint - leadingPoint;
                                // The meeting point is kept on the segment: past the leading end
                                // it becomes that end, further than the segment's length from it
                                // the trailing end.
                                Vector2 deltaFromLeadingPointDirection = deltaFromLeadingPoint.normalized;
                                if( Vector2.Dot( deltaFromLeadingPointDirection , segmentDirection ) > 0 )
                                    collisionPoint = leadingPoint;
                                else if( deltaFromLeadingPoint.sqrMagnitude > segment.sqrMagnitude )
                                    collisionPoint = trailingPoint;

                                //measure the distance of the collision point to the slope
                                Vector2 slopePoint;
                                // Distance to the slope along the perpendicular; if the ray
                                // misses, the nearer slope end is used and the point slides along
                                // the movement line to line up with it.
                                if( !Pankapu.Helper.Math.RayIntersectionWithSegment( collisionPoint , slopeDirectionPerpendicular , slopePt1 , slopePt2 , out slopePoint ) )
                                {
                                    Vector2 deltaFromSlopeStart = collisionPoint - slopePt1;
                                    Vector2 deltaFromSlopeStartDirection = deltaFromSlopeStart.normalized;
                                    if( Vector2.Dot( deltaFromSlopeStartDirection , slopeOffsetDirection ) < 0 )
                                    {
                                        collisionPoint = Pankapu.Helper.Math.GetClosestPointOnLineV2( collisionPoint , collisionPoint + deltaMovementDirection , slopePt1 , false );
                                        slopePoint = slopePt1;
                                    }
                                    else
                                    {
                                        collisionPoint = Pankapu.Helper.Math.GetClosestPointOnLineV2( collisionPoint , collisionPoint + deltaMovementDirection , slopePt2 , false );
                                        slopePoint = slopePt2;
                                    }
                                }

                                float distanceToSlope = Vector2.Distance( collisionPoint , slopePoint );
                                // Only points within the collider thickness of the slope block;
                                // higher ones leave room to pass.
                                if( distanceToSlope <= perpendicularSize )
                                {
                                    Vector2 closestPointOnFront = Pankapu.Helper.Math.GetClosestPointOnLineV2( initialFrontPosition , initialFrontPosition + slopeDirectionPerpendicular , collisionPoint , false );
                                    float collisionDistance = Vector2.Distance( closestPointOnFront , collisionPoint );
                                    // Only a strictly nearer point replaces an earlier one.
                                    if( collisionDistance < distance )
                                    {
                                        foundClosestPoint = true;
                                        result = collisionPoint;
                                        distance = collisionDistance;
                                        collisionSlopeAngle = segmentSlopeAngle;
                                        collisionSlopeGravityDirection = Vector2.Dot( segmentDirection , GravityDirection ) > 0 ? 
                                                                            segmentDirection : 
                                                                            -segmentDirection;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return foundClosestPoint;
        }

		/// <summary>
		/// Snaps the element onto a moving platform that is about to reach it. The platform's
		/// nearest walkable segment under two feet probes is found as in followGround; when its gap
		/// to the element along gravity fits within the platform's own movement along gravity, and
		/// the element is falling or the platform covers more than the gap left after the element's
		/// own vertical move, the element is moved onto it and grounded, provided its feet are
		/// above the segment.
		/// </summary>
		public override void CheckMovingPlatformAsGround( Collider2D movingGroundCollider , Vector2 movingGroundDeltaMovement )
		{
			// Without vertical detection the platform is never snapped onto.
			if(!VerticalDetection)
				return;

			Bounds cBounds = PositionCollider.bounds;
            Vector2 colliderCenter = cBounds.center;

			//check if there is collision
			Vector2 detectGroundFront , detectGroundBack;
            
			// These probes are spread along the positive axis rather than by facing and sit 0.01
			// inside each end.
			if(GravityDirection.y != 0)
			{
				float horizontalDeltaPosition = cBounds.extents.x - 0.01f;
				float verticalDeltaPosition = cBounds.extents.y * Mathf.Sign( GravityDirection.y );
				detectGroundFront = new Vector2( colliderCenter.x + horizontalDeltaPosition , colliderCenter.y + verticalDeltaPosition );
				detectGroundBack = new Vector2( colliderCenter.x - horizontalDeltaPosition , colliderCenter.y + verticalDeltaPosition );
            }
			else
			{
				float horizontalDeltaPosition = cBounds.extents.x * Mathf.Sign( GravityDirection.x );
				float verticalDeltaPosition = cBounds.extents.y - 0.01f;
				detectGroundFront = new Vector2( colliderCenter.x + horizontalDeltaPosition , colliderCenter.y + verticalDeltaPosition );
				detectGroundBack = new Vector2( colliderCenter.x + horizontalDeltaPosition , colliderCenter.y - verticalDeltaPosition );
			}

			ColliderUtils.ColliderPaths paths = ColliderUtils.GetColliderPathsInstance();
			ColliderUtils.GetColliderPaths( movingGroundCollider , 
											ref paths , 
											out bool closedCollider );

			bool foundClosestPoint = false;
			float closestPointSqrDistance = float.PositiveInfinity;
			float closestPointSlope = 0;
			Vector2 closestPoint = Vector2.zero;
			Vector2 closestPointSlopeGravityDirection = Vector2.zero;
			int startIntersectionPointIndex = 0;
			int endIntersectionPointIndex = 0;
			int pathIndex = 0;

			for (int i = 0; i < paths.Count; i++) 
			{
				// Segments are ordered along the gravity perpendicular, the same direction passed
				// for the movement.
				if( followGroundFindStartSegment(   paths.GetPath( i ) , closedCollider , detectGroundFront , detectGroundBack , 
													GravityPerpendicularDirection , GravityPerpendicularDirection , ref foundClosestPoint , 
													ref closestPoint , ref closestPointSqrDistance , ref closestPointSlope , 
													ref closestPointSlopeGravityDirection , 
													ref startIntersectionPointIndex , ref endIntersectionPointIndex ) )
				{
					pathIndex = i;
				}
			}

			//if the closest ground point is within the platform movement we can adjust the position to be over it
			if(foundClosestPoint)
			{
                // The gaps below are measured from the target position, not from the collider's
                // face.
                Vector2 movingGroundPosition = (Vector2)Target.Position;
                // The element's own world movement along gravity for this step.
                Vector2 currentMovingGroundDeltaMovement = Target.ComputeWorldVerticalDeltaMovement( true );
                Vector2 currentMovingGroundDeltaMovementDirection = currentMovingGroundDeltaMovement.normalized;

				//delta from position to ground
				Vector2 deltaPositionPositionAndGround = closestPoint - movingGroundPosition;
				// Gap between the position and the ground point, kept only along gravity.
				Vector2 deltaPositionPositionAndGroundNoGravityIsProjected = 
							Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , GravityDirection , deltaPositionPositionAndGround , false );

				//delta from position with increased movement, to ground
				Vector2 newPositionPlatform = ( movingGroundPosition + currentMovingGroundDeltaMovement );
				// The same gap after the element's own vertical movement.
				Vector2 deltaNewPositionPlatformAndGround = closestPoint - newPositionPlatform;
				Vector2 deltaNewPositionPlatformAndGroundNoGravityProjected = 
							Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , GravityDirection , deltaNewPositionPlatformAndGround , false );

				//delta platform movement projected into gravit direction
				Vector2 movingGroundDeltaMovementGravityComponent = 
							Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , GravityDirection , movingGroundDeltaMovement , false );
				
				//if we aren't going far, need to update position, to avoid player fall due to adjustments in later code
				if(deltaPositionPositionAndGroundNoGravityIsProjected.magnitude <= movingGroundDeltaMovementGravityComponent.magnitude)
				{
					//if he is going in opposite directiono or the offset is major to new ones
					if(Vector2.Dot( currentMovingGroundDeltaMovementDirection , GravityDirection ) > 0 || 
						movingGroundDeltaMovementGravityComponent.sqrMagnitude > deltaNewPositionPlatformAndGroundNoGravityProjected.sqrMagnitude )
					{
						// Path holding the segment found, used for the above-platform test.
						List<Vector2> stoppingPointPath = paths.GetPath( pathIndex );
                        
						//check if close to platform then update position if so
						Vector2 positionColliderBackFoot = Vector2.zero , positionColliderFrontFoot = Vector2.zero;

						// Feet on the gravity-side face, 0.01 inside each end.
						if(GravityDirection.y != 0)
						{
							float verticalPosition = colliderCenter.y + cBounds.extents.y * GravityDirection.y;
							float horizontalDeltaPosition = cBounds.extents.x - 0.01f;
							positionColliderBackFoot = new Vector2( colliderCenter.x - horizontalDeltaPosition , verticalPosition );
							positionColliderFrontFoot = new Vector2( colliderCenter.x + horizontalDeltaPosition , verticalPosition );
						}
						else
						{
							float horizontalPosition = colliderCenter.x + cBounds.extents.x * GravityDirection.x;
							float verticalDeltaPosition = cBounds.extents.y - 0.01f;
							positionColliderBackFoot = new Vector2( horizontalPosition , colliderCenter.y - verticalDeltaPosition );
							positionColliderFrontFoot = new Vector2( horizontalPosition , colliderCenter.y + verticalDeltaPosition );
						}

						// Feet lifted 0.01 against gravity so a segment level with the face still
						// counts as below.
						Vector2 offsetFixRays = -0.01f * GravityDirection;
						Vector2 plat01 = positionColliderBackFoot + offsetFixRays;
						Vector2 plat02 = positionColliderFrontFoot + offsetFixRays;

						bool abovePlatform = checkIfAbovePlatform( stoppingPointPath[ startIntersectionPointIndex ] , 
																	stoppingPointPath[ endIntersectionPointIndex ] , 
																	plat01 , plat02);

						//snap to the platform when above it
						if(abovePlatform)
						{
							// Only the y coordinate moves, by the gap's y component, which places
							// the position on the segment's height; x and z are kept.
							Vector3 deltaGroundPlatformBefore = new Vector3( Target.Position.x , 
                                                                                Target.Position.y + deltaPositionPositionAndGroundNoGravityIsProjected.y , 
                                                                                Target.Position.z );
							Target.Position = deltaGroundPlatformBefore;
							
							Target.SetGround(   movingGroundCollider.gameObject , movingGroundCollider , 
												closestPointSlope , closestPointSlopeGravityDirection , 
												Target.IsGrounded );
						}
					}
				}
			}

			// The platform paths go back to the pool in every case.
			ColliderUtils.FreeColliderPathsInstance( paths );
		}
        
		/// <summary>
		/// Carries the element by a moving ground's movement. The movement is split into parts
		/// across and along gravity; a rise checks the roof, where a crush stops the cross
		/// movement, and a descent looks for other ground to land on. The cross part is swept with
		/// horizontalDetection, and whatever it blocked is followed along the ground from the
		/// contact. The result goes straight onto the position without touching velocity, and with
		/// both detections off the raw movement is applied.
		/// </summary>
		public override void MoveWithGround( Vector2 movingGroundDeltaMovement )
		{
            if(HorizontalDetection || VerticalDetection)
            {
                //compute horizontal and vertical
                Bounds cBounds = PositionCollider.bounds;
                Vector2 movementPerpendicularComponent = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , GravityPerpendicularDirection , movingGroundDeltaMovement , false );
                Vector2 movementGravityComponent = Pankapu.Helper.Math.GetClosestPointOnLineV2( Vector2.zero , GravityDirection , movingGroundDeltaMovement , false );
                
			    //check roof, vertical check up and do the calculations
                bool ignoreFollowGround = false;
                // Sign of the gravity part: negative is a rise, positive a descent, zero neither
                // check.
                float horizontalDotResult = Vector2.Dot( movementGravityComponent.normalized , GravityDirection );
                if(horizontalDotResult < 0)
                {
                    // A crushed element keeps no cross movement from the ground this step.
                    ignoreFollowGround = checkRoof( cBounds.center , cBounds , movementGravityComponent , ref movementPerpendicularComponent );
                }
                else if(horizontalDotResult > 0)
                {
                    //vertical check down and do the calculations
                    checkNewGroundOnMovingGround( cBounds.center , cBounds , ref movementGravityComponent , ref movementPerpendicularComponent );
                }
			
			    //if we have any movement in the perpendicular plane, let's update it
                if(!ignoreFollowGround && movementPerpendicularComponent.sqrMagnitude > 0)
                {
					//update with movement, if collided, update adjusted magnitude
                    Vector2 old = movementPerpendicularComponent;
                    // Sweep of the cross part only, from the current centre.
                    if( horizontalDetection( cBounds.center , cBounds , 
                                         ref movementPerpendicularComponent , ref movementGravityComponent , 
                                         false , false , out Collider2D nil , 
                                         out float nil2 , out Vector2 nil3  ) )
					{
						// Part of the cross movement the sweep blocked, followed along the ground
						// from the contact point instead.
						Vector2 groundFollowHorizontalMovement = old - movementPerpendicularComponent;
						Vector2 groundFollowVerticalAdjustment = Vector2.zero;
						// Ground following starts from the centre moved by the allowed cross
						// movement, and its corrections add to both parts.
						followGround( (Vector2)cBounds.center + movementPerpendicularComponent , cBounds , Target.Ground , Target.GroundCollider , 
									    ref groundFollowHorizontalMovement , ref groundFollowVerticalAdjustment );
						movementPerpendicularComponent += groundFollowHorizontalMovement;
						movementGravityComponent += groundFollowVerticalAdjustment;
                    }
				}

                //update forcing position
				Target.Position += (Vector3)movementPerpendicularComponent + (Vector3)movementGravityComponent;
			}
            else
            {
                // Raw movement when neither detection runs.
                Target.Position += (Vector3)movingGroundDeltaMovement;
            }
		}

        /// <summary>
        /// Lets a descending moving ground hand the element over to another collider. The current
        /// ground collider is disabled during a vertical sweep so only other colliders can be
        /// found; a hit is accepted when its y movement keeps the sign and is shorter, and then
        /// replaces both parts and becomes the ground. Ground moving (0,-0.3) over a floor 0.1
        /// below gives (0,-0.1) and a new ground. Mathf.Sign returns 1 for 0, so a zero y counts as
        /// positive.
        /// </summary>
        private bool checkNewGroundOnMovingGround(Vector2 positionColliderCenter, Bounds positionColliderBounds, ref Vector2 verticalDeltaMovement,
                                                    ref Vector2 horizontalDeltaMovement)
		{
            bool retorno = false;
            Vector2 deltaVerticalMovement = verticalDeltaMovement;
            Vector2 deltaHorizontalMovement = horizontalDeltaMovement;
            Collider2D ground = Target.GroundCollider;

			//update and get collision info without the ground we are already colliding with
            ground.enabled = false;
			if( doVerticalDetection( positionColliderCenter , positionColliderBounds , 
										ref deltaVerticalMovement , ref deltaHorizontalMovement ,
										true , true , 
                                        out bool isGoingUp , out Collider2D closestPointObstacleCollider , 
                                        out float closestPointSlopeAngle , out Vector2 closestPointSlopeGravityDirection ) &&
                Mathf.Sign(deltaVerticalMovement.y) == Mathf.Sign(verticalDeltaMovement.y) && 
                deltaVerticalMovement.magnitude < verticalDeltaMovement.magnitude )
            {
                verticalDeltaMovement = deltaVerticalMovement;
                horizontalDeltaMovement = deltaHorizontalMovement;
                Target.SetGround(   closestPointObstacleCollider.gameObject , closestPointObstacleCollider , 
                                    closestPointSlopeAngle , closestPointSlopeGravityDirection , true );
                retorno = true;
			}
            // The ground collider is enabled again whatever the sweep found.
            ground.enabled = true;

            return retorno;
		}

		/// <summary>
		/// Checks for a ceiling when the ground rises. Two rays from just inside each side of the
		/// collider go against gravity for half its height plus the rise; both hitting means
		/// crushed, and one hitting shifts both rays 0.05 away from the hit side until clear,
		/// within MaxHorizontalSlide, or else crushed. Crushing sets life points to 0 and returns
		/// true; otherwise the shift, plus 0.01, is added to the horizontal part.
		/// </summary>
		private bool checkRoof( Vector2 positionColliderCenter , Bounds positionColliderBounds , 
                                Vector2 verticalDeltaMovement , ref Vector2 horizontalDeltaMovement)
        {
			Vector2 globalPerpenicularOffset;
			float rayDistance;
			if(GravityDirection.y != 0)
			{
				// Side offset is half the width minus 0.01: extents 0.5 give rays 0.49 each side
				// of the centre.
				globalPerpenicularOffset = GravityPerpendicularDirection * (positionColliderBounds.extents.x - 0.01f);
				rayDistance = positionColliderBounds.extents.y;
			}
			else
			{
				globalPerpenicularOffset = GravityPerpendicularDirection * (positionColliderBounds.extents.y - 0.01f);
				rayDistance = positionColliderBounds.extents.x;
			}

            Vector2 detectGroundFront1 = positionColliderCenter - globalPerpenicularOffset;
            Vector2 detectGroundBack1 = positionColliderCenter + globalPerpenicularOffset;
		
			// Ray length is the rise plus half the height: a rise of 0.2 with half height 1 gives
			// 1.2.
			float delta = verticalDeltaMovement.magnitude + rayDistance;

			bool goExit = true;
			bool crushed = false;
            float totalHorizontalShift = 0;
			do 
            {
                RaycastHit2D result01 = Physics2D.Raycast( detectGroundFront1 , -GravityDirection , delta , 
				 											PlatformLayers);
                RaycastHit2D result02 = Physics2D.Raycast( detectGroundBack1 , -GravityDirection , delta , 
				 											PlatformLayers);

                // Blocked on both sides: there is nowhere to slide.
                if(result01 && result02)
                {
                    crushed = true;
                }
                else if(result01)
                {
                    // Shifting only continues in one direction: once moved one way, a hit that
                    // would push it the other way ends as crushed.
                    if(totalHorizontalShift >= 0 && totalHorizontalShift <= MaxHorizontalSlide)
                    {
                        detectGroundFront1 += 0.05f * GravityPerpendicularDirection;
                        detectGroundBack1 += 0.05f * GravityPerpendicularDirection;
                        totalHorizontalShift+= 0.05f;
                    }
                    else
                        crushed = true;
                }
                else if(result02)
                {
                    if(totalHorizontalShift <= 0 && totalHorizontalShift >= -MaxHorizontalSlide)
                    {
                        detectGroundFront1 -= 0.05f * GravityPerpendicularDirection;
                        detectGroundBack1 -= 0.05f * GravityPerpendicularDirection;
                        totalHorizontalShift-= 0.05f;
                    }
                    else
                        crushed = true;
                }
                else
                    goExit = false;
			} while( goExit && !crushed );

            if(crushed)
            {
                // Crushing runs a pooled feature change that sets the target's life points to 0.
                FeatureChangeAction lifeChange = ActionPool<FeatureChangeAction>.GetAction();
                lifeChange.Target = Target;
                lifeChange.Reason = EFeatureChangeReason.Crushed;
                lifeChange.FeatureType = EFeatureType.LifePoints;
                lifeChange.Operation = EOperationType.Set;
                lifeChange.BaseModifier = 0;
                lifeChange.Start();

                return true;
            }
            
			//erase horizontal adjustement
            if(totalHorizontalShift < 0)
                totalHorizontalShift-= 0.01f;
            else if(totalHorizontalShift > 0)
                totalHorizontalShift+= 0.01f;
            
            // Shift kept as a horizontal adjustment: two steps of 0.05 give 0.10, plus 0.01, so
            // 0.11.
            horizontalDeltaMovement = horizontalDeltaMovement + 
                                        totalHorizontalShift * GravityPerpendicularDirection;
            
            return false;
		}
        
        /// <summary>
        /// Turns a push from a moving ground into a Move: the push is split into parts along and
        /// across gravity and applied as a local delta with zero deltaTime, so collisions are
        /// resolved but velocity is unchanged.
        /// </summary>
        public override void PushedByGround( MovingGround ground , Collider2D groundCollider , Vector3 groundMovement )
		{
			//vertical movement
			Vector2 delta01 = (Vector2)Pankapu.Helper.Math.GetClosestPointOnLine( Vector2.zero , GravityDirection , groundMovement , false );

			//check if the grounds goes in the same direction as gravity
			float projectedResult = Vector2.Dot( (Vector2)groundMovement , GravityDirection );
			// Flips y so that a push along gravity ends up negative, the sign Move reads as
			// falling: with gravity (0,1) a push of (0,0.2) becomes -0.2, while with gravity
			// (0,-1) a push of (0,-0.2) already is negative and stays.
			if(  (projectedResult > 0 && delta01.y > 0) || 
				 (projectedResult < 0 && delta01.y < 0) )
				delta01.y = -delta01.y;
				
			//horizontal movement
            Vector2 delta02 = (Vector2)Pankapu.Helper.Math.GetClosestPointOnLine( Vector2.zero , GravityPerpendicularDirection , groundMovement , false );
            
            // deltaTime 0 skips the velocity update inside Move.
            Move( delta01 + delta02 , 0 );
		}
        
        /// <summary>
        /// Tells whether a platform segment lies at or below the feet along gravity. Each end is
        /// projected onto the feet segment; if the projection lands on it, the point on the
        /// platform's line straight along gravity from it is used, otherwise the end itself. The
        /// platform counts as below only when both points lie at or along gravity from their feet
        /// points, and a zero offset counts as below.
        /// </summary>
        private bool checkIfAbovePlatform(  Vector2 pt1, Vector2 pt2, 
                                            Vector2 foot01WithOffset , Vector2 foot02WithOffset )
        {
            bool retorno = false;

            //get first of all closest point for each platform extremes
            bool closestPointIsOnSegment;
            Vector2 closestPoint01 = Pankapu.Helper.Math.GetClosestPointOnSegment(  foot01WithOffset , 
                                                                                    foot02WithOffset , 
                                                                                    pt1, out closestPointIsOnSegment );

            //valid projection over the platform segment
            Vector2 intersectionPlane01;
            if(closestPointIsOnSegment)
            {
                Pankapu.Helper.Math.LinesIntersection(  pt1 , pt2 , closestPoint01 , closestPoint01 + GravityDirection, 
                                                        false, out intersectionPlane01 );
            }
            else
                intersectionPlane01 = pt1;

            Vector2 closestPoint02 = Pankapu.Helper.Math.GetClosestPointOnSegment( foot01WithOffset , 
                                                                                    foot02WithOffset ,
                                                                                    pt2, out closestPointIsOnSegment );

            //valid projection over the platform segment
            Vector2 intersectionPlane02;
            if(closestPointIsOnSegment)
            {
                Pankapu.Helper.Math.LinesIntersection(  pt1, pt2 , closestPoint02, 
                                                    closestPoint02 + GravityDirection, 
                                                    false, out intersectionPlane02 );
            }
            else
                intersectionPlane02 = pt2;
            
            //get deltas to see if both are valid or not
            Vector2 iAC = intersectionPlane01 - closestPoint01;
            Vector2 iBD = intersectionPlane02 - closestPoint02;
            
            Vector2 iAC01 = iAC.normalized;
            Vector2 iBD01 = iBD.normalized;

            if(Vector2.Dot( iAC01, GravityDirection ) >= 0 && Vector2.Dot( iBD01, GravityDirection ) >= 0 )
            {
                retorno = true;
            }
            
            return retorno;
        }

        /// <summary>
        /// Normal test: an angle above SlopeLimit is an obstacle; inverted test: an angle at or
        /// below it is. With 60, 70 is an obstacle in the normal test, while 40 and 60 are
        /// obstacles in the inverted one.
        /// </summary>
        private bool checkIfAngleIsObstacle(bool invertObstacleSignComparison, float angle)
        {
            return invertObstacleSignComparison ? ( angle <= SlopeLimit ) : ( angle > SlopeLimit );
        }

        /// <summary>
        /// Only objects tagged "InstantBreakingPlatform" are searched for the component; others
        /// give null, as does a tagged object without it.
        /// </summary>
        private AbstractInstantBreakingPlatform getInstantBreakingPlatform(GameObject gameObject)
        {
            AbstractInstantBreakingPlatform instantBreakingPlatform = null;

            if(gameObject.CompareTag("InstantBreakingPlatform"))
                instantBreakingPlatform = gameObject.GetComponent<AbstractInstantBreakingPlatform>();

            return instantBreakingPlatform;
        }

		/// <summary>
		/// Measures the distance from the sweep's collision line to a segment and returns the
		/// segment point nearest it. When the first swept edge line meets the segment's line, each
		/// segment end is paired with its projection on the collision line, and an end that does
		/// not project onto it is replaced by where the matching edge's sweep line meets the
		/// segment; the shorter pair wins. Otherwise the segment end closer to the collision line
		/// wins.
		/// </summary>
		private void getClosestPoint(   Vector2 collisionLinePt1 , Vector2 collisionLinePt1WithMovement , 
                                        Vector2 collisionLinePt2 , Vector2 collisionLinePt2WithMovement , 
                                        Vector2 pt1 , Vector2 pt2, out Vector2 result , out float distance )
        {
			//get if the closest point on line with offset is inside the collider, if so
			//we need to use the closest point from the collision line
			Vector2 linesIntersection;
            if(Pankapu.Helper.Math.LinesIntersection(   collisionLinePt1,
                                                        collisionLinePt1WithMovement,
                                                        pt1 , pt2, false , out linesIntersection))
            {
                Vector2 linesIntersection02;
                Pankapu.Helper.Math.LinesIntersection(  collisionLinePt2,
                                                        collisionLinePt2WithMovement,
                                                        pt1 , pt2, false , out linesIntersection02);

                Vector2 closePointSegment;
                bool valid = Pankapu.Helper.Math.GetClosestPointOnSegment(  collisionLinePt1, collisionLinePt2,
                                                                            pt1, out closePointSegment );

                Vector2 closePointSegment02;
                bool valid02 = Pankapu.Helper.Math.GetClosestPointOnSegment(  collisionLinePt1, collisionLinePt2,
                                                                            pt2, out closePointSegment02 );

                Vector2 centerSegmentNormalized = (collisionLinePt1 - collisionLinePt2).normalized;

                // Offsets of the projections from collisionLinePt2, signed by their direction
                // toward collisionLinePt1; the projection further toward collisionLinePt1 is
                // paired with the first sweep line.
                Vector2 deltaSlopSegment01 = closePointSegment - collisionLinePt2;
                Vector2 deltaSlopSegment02 = closePointSegment02 - collisionLinePt2;

                float dotSlopeSegmentOffset01 = Vector2.Dot( centerSegmentNormalized , 
                                                            deltaSlopSegment01.normalized );
				float dotSlopeSegmentOffset02 = Vector2.Dot( centerSegmentNormalized , 
                                                            deltaSlopSegment02.normalized );

                Vector2 point01;
                Vector2 slop01;
                bool slop01IsOnSegment;
                Vector2 point02;
                Vector2 slop02;
                bool slop02IsOnSegment;

                //pair each segment point with its projection on the collision line
                if(deltaSlopSegment01.sqrMagnitude * dotSlopeSegmentOffset01 > deltaSlopSegment02.sqrMagnitude * dotSlopeSegmentOffset02)
                {
                    point01 = pt1;
                    slop01 = closePointSegment;
                    slop01IsOnSegment = valid;
                    point02 = pt2;
                    slop02 = closePointSegment02;
                    slop02IsOnSegment = valid02;
                }
                else
                {
                    point01 = pt2;
                    slop01 = closePointSegment02;
                    slop01IsOnSegment = valid02;
                    point02 = pt1;
                    slop02 = closePointSegment;
                    slop02IsOnSegment = valid;
                }

                //check if is segment
                if(!slop01IsOnSegment)
                {
                    // This end lies off the collision line, so the first sweep line's meeting
                    // point with the segment stands in for it, measured from collisionLinePt1.
                    point01 = linesIntersection;
                    slop01 = collisionLinePt1;
                }

                if(!slop02IsOnSegment)
                {
                    // Same replacement for the second end, measured from collisionLinePt2.
                    point02 = linesIntersection02;
                    slop02 = collisionLinePt2;
                }

                float distance01 = Vector2.Distance( point01 , slop01 );
                float distance02 = Vector2.Distance( point02 , slop02 );

                // The shorter pair wins; a tie goes to the second one.
                if(distance01 < distance02)
                {
                    distance = distance01;
                    result = point01;
                }
                else
                {
                    distance = distance02;
                    result = point02;
                }
            }
            else
            {
                //just use regular method and distance between the points
                Vector2 closestPointCollision01 = (Vector2)Pankapu.Helper.Math.GetClosestPointOnLine(   collisionLinePt1 , collisionLinePt2 , 
                                                                                                            pt1 , false );
                // No meeting with the first sweep line: each end is measured straight to its
                // closest point on the collision line's infinite line.
                Vector2 closestPointCollision02 = (Vector2)Pankapu.Helper.Math.GetClosestPointOnLine(   collisionLinePt1 , collisionLinePt2 , 
                                                                                                            pt2 , false );

                float distance01 = Vector2.Distance( closestPointCollision01 , pt1 );
                float distance02 = Vector2.Distance( closestPointCollision02 , pt2 );
                
                // The closer end wins; a tie goes to pt2.
                if(distance01 < distance02)
                {
                    distance = distance01;
                    result = pt1;
                }
                else
                {
                    distance = distance02;
                    result = pt2;
                }
            }
        }
    }
}
