/*
 * Simulates a rolling ball with its own raycast physics. PhysicRun applies gravity and slope
 * acceleration, casts horizontal rays against walls and vertical rays against ground, then moves,
 * spins and shadows the ball. Run counts the ball's lifetime. impact is reached by timeout, by a
 * wall when DestroyOnObstacle is set, or by touching another ball; it plays the explosion, and
 * once that animation completes the object is moved far away and deactivated. Initialize resets
 * this per-life state each time the ball is reused.
 */
using UnityEngine;
using static Pankapu.Helper.Math;

namespace Pankapu
{
	public class IndianaBalls : GameElement
	{
		public LethalZone LethalZone;
		public CircleCollider2D PositionCollider;
		public LayerMask ObstacleLayer;
		public bool DestroyOnObstacle;
		public GameObject[] IgnoredObstacles;
		public Spine.Unity.SkeletonAnimation Body;
		public MeshRenderer BodyRenderer;
		public Transform BodyTransform;
		public SpriteRenderer ShadowRenderer;
		public Transform ShadowTransform;
		/// <summary>
		/// Number of wall-probing rays spread evenly over the ball's height; with 5 they sit at 1/6
		/// through 5/6 of the diameter, never at the very top or bottom.
		/// </summary>
		public int HorizontalRaycastCount = 5;
		/// <summary>
		/// Number of ground-probing rays spread across the ball's width; the one at index
		/// (count-1)/2 counts as the centre ray when deciding whether to run the fall-width check.
		/// </summary>
		public int VerticalRaycastCount = 1;
		public float Gravity = -25;
		public float LifeSpan = 30;
		public Vector2 StartVelocity = new Vector2( 6, 0 );
		public float MaxFallSpeed = 30f;
		/// <summary>
		/// Maps ground slope in degrees to horizontal acceleration per second; with these
		/// flat-tangent keys a 30 degree slope evaluates to 2.
		/// </summary>
		public AnimationCurve SlopesAcceleration = new AnimationCurve( 
			new Keyframe( 0, 0 ), 
			new Keyframe( 60f, 4f ) );
		/// <summary>
		/// Probe widths used while rolling over an edge: rays are cast half of each width to either
		/// side of the next position, so with 2.5 and 3.5, ground up to 1.75 units away keeps the
		/// ball grounded.
		/// </summary>
		public float[] FallMinWidth = new float[] { 2.5f, 3.5f };
		/// <summary>
		/// Fixed downward reach of the ground rays when the ball was grounded last step, so it
		/// follows gently descending ground instead of starting to fall.
		/// </summary>
		public float GroundMargin = .25f;
		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter LoopEmitter;
		public FMODUnity.StudioEventEmitter DestructionEmitter;
		public FMODUnity.StudioEventEmitter ReachGroundEmitter;

		private Vector3 m_velocity;
		private bool m_hasGround;
		private float m_groundSlope;
		/// <summary>
		/// Sign of the ground normal's x: -1, 0 or 1.
		/// </summary>
		private float m_groundSlopeDirection;
		/// <summary>
		/// Seconds lived; impact sets it above LifeSpan so PhysicRun and Run both stop simulating.
		/// </summary>
		private float m_lifeSpanTimer;
		private float m_circlePerimeter;
		/// <summary>
		/// Guards impact so the explosion starts only once per Initialize.
		/// </summary>
		private bool m_impact;
		private bool m_bodyIsEnabled;
		private bool m_explosionEnabled;
		/// <summary>
		/// Shared buffer for every non-allocating raycast; hits beyond five per ray are dropped.
		/// </summary>
		private RaycastHit2D[] m_collisionResults;

		public const string ANIMATION_NAME_STATIC = "OK_static";
		public const string ANIMATION_NAME_EXPLOSION = "OK_explosion";
		public const string PARAM_NAME_BALL = "Ball";
		public const string METHOD_DISABLE_GAMEOBJECT = "disableGameObject";



		protected override void Awake ()
		{
			base.Awake ();

			// Circumference, used to turn horizontal travel into spin degrees.
			m_circlePerimeter = PositionCollider.radius * Mathf.PI * 2;

			m_collisionResults = new RaycastHit2D[5];
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			LethalZone = null;
			PositionCollider = null;
			IgnoredObstacles = null;
			Body = null;
			BodyRenderer = null;
			BodyTransform = null;
			ShadowRenderer = null;
			ShadowTransform = null;
			LoopEmitter.Stop();
			LoopEmitter = null;
			DestructionEmitter = null;
			ReachGroundEmitter = null;
			m_collisionResults = null;
		}

		public void Initialize ()
		{
			m_impact = false;
			ShadowRenderer.enabled = true;
			PositionCollider.enabled = true;
			LethalZone.enabled = true;
			m_velocity = StartVelocity;
			m_lifeSpanTimer = 0;
			Body.enabled = true;
			// Switches to the idle looping animation and makes Spine apply it immediately, so a
			// reused ball does not show a frame of its previous explosion.
			Body.state.SetAnimation( 0, ANIMATION_NAME_STATIC, true );
			Body.Update( 0 );
			Body.LateUpdate();
			m_explosionEnabled = false;
			m_bodyIsEnabled = true;
			LoopEmitter.Play();
		}



		public override bool HasPhysicRun { get { return true; } }
		public  override void PhysicRun ()
		{
			base.PhysicRun ();

			// A ball that timed out or exploded no longer moves.
			if( m_lifeSpanTimer > LifeSpan )
				return;

			// Side of travel taken before slope acceleration changes the velocity; the wall rays
			// start on this side of the circle.
			bool rightSign = m_velocity.x > 0;

			if( !m_hasGround )
			{
				// Gravity applies only while airborne, and downward speed is clamped at
				// MaxFallSpeed.
				m_velocity.y += Gravity * Time.deltaTime;
				m_velocity.y = Mathf.Max( -MaxFallSpeed, m_velocity.y );
			}

			// Collisões com superficies
			if( m_hasGround && m_groundSlope > .5f )
			{
				// When the velocity's sign equals the normal's x sign, the ball heads the way the
				// surface descends and its speed grows by the curve's value. Otherwise its speed
				// shrinks, which can reverse it on a steep climb. Slopes of 0.5 degrees or less
				// count as flat.
				bool upSlope = Mathf.Sign( m_velocity.x ) == m_groundSlopeDirection;

				if( upSlope )
				{
					if( rightSign )
						m_velocity.x += SlopesAcceleration.Evaluate( m_groundSlope ) * Time.deltaTime;
					else m_velocity.x -= SlopesAcceleration.Evaluate( m_groundSlope ) * Time.deltaTime;
				}
				else
				{
					if( rightSign )
						m_velocity.x -= SlopesAcceleration.Evaluate( m_groundSlope ) * Time.deltaTime;
					else m_velocity.x += SlopesAcceleration.Evaluate( m_groundSlope ) * Time.deltaTime;
				}
			}

			Vector3 frameOffset = m_velocity * Time.deltaTime;
			bool hitObstacle = false;
			Vector3 position = m_transform.position;
			float absx = Mathf.Abs( frameOffset.x );

			for( int i = 0; i < HorizontalRaycastCount; i++ )
			{
				// Ray height inside the circle: for i=0 with 5 rays and radius 0.5 it is 1/6 of
				// the diameter above the bottom, about 0.17.
				Vector2 rayOrigin = new Vector2( 0, position.y + PositionCollider.offset.y - PositionCollider.radius + 
				                                 Mathf.Lerp( 0, PositionCollider.radius * 2, ( 1f + (float)i ) / (float)( HorizontalRaycastCount + 1 ) ) );

				float yOrigin = rayOrigin.y - ( position.y + PositionCollider.offset.y );
				// Moves the origin out to the circle's edge at that height, so the ray length can
				// be exactly this step's horizontal travel.
				float xDistance = Mathf.Sqrt( PositionCollider.radius * PositionCollider.radius - yOrigin * yOrigin );

				rayOrigin.x = ( rightSign ? xDistance : -xDistance ) + position.x + PositionCollider.offset.x;

				int hitsNumber = Physics2D.RaycastNonAlloc( rayOrigin, 
					m_velocity.x > 0 ? Vector2.right : Vector2.left, 
					m_collisionResults, absx, ObstacleLayer );

				for( int j = 0; j < hitsNumber; j++ )
				{
					RaycastHit2D hit = m_collisionResults[j];

					// Verifica se o objeto colidido é valido
					if( IgnoredObstacles == null || System.Array.IndexOf( IgnoredObstacles, hit.collider.gameObject ) == -1 )
					{
						// A hit counts as a wall only if three things hold: the ray did not start
						// inside the collider (a fraction of 0), the hit lies within this step's
						// travel, and its normal is at least 60 degrees from up. Shallower
						// surfaces are left to the ground rays.
						if( hit.fraction > 0 && hit.distance < absx && Vector3.Angle( hit.normal, Vector2.up ) >= 60 )
						{
							if( DestroyOnObstacle )
							{
								impact();
								return;
							}
							// Colisão lateral detectada
							frameOffset.x = hit.point.x - rayOrigin.x;
							hitObstacle = true;
						}
					}
				}
			}

			bool lastHasGround = m_hasGround;
			m_hasGround = false;

			// Verificação se a bola já colidiu no chão
			float minNormalAngle = float.PositiveInfinity;
			RaycastHit2D groundObstacle = new RaycastHit2D();
			float groundYOrigin = 0;
			bool hitGroundAtOriginXPosition = false;
			// When grounded last step, the rays reach a fixed GroundMargin below the ball; in the
			// air they reach as far as this step's vertical travel.
			float verticalOffset = lastHasGround ? -GroundMargin : frameOffset.y;

			for( int i = 0; i < VerticalRaycastCount; i++ )
			{
				Vector2 rayOrigin = new Vector2( position.x + PositionCollider.offset.x - PositionCollider.radius + 
				                                 Mathf.Lerp( 0, PositionCollider.radius * 2, ( 1f + (float)i ) / (float)( VerticalRaycastCount + 1 ) ),
				                                 position.y + PositionCollider.offset.y );
				float xOrigin = rayOrigin.x - ( position.x + PositionCollider.offset.x );
				float yDistance = Mathf.Sqrt( PositionCollider.radius * PositionCollider.radius - xOrigin * xOrigin );
				// Ground is searched below where the ball will be after its horizontal move.
				rayOrigin.x += frameOffset.x;
				// Bottom of the circle at this ray's x; gaps to the ground are measured from it.
				float surfaceYOrigin = -yDistance + position.y + PositionCollider.offset.y;

				int hitsNumber = Physics2D.RaycastNonAlloc( rayOrigin, Vector2.down, m_collisionResults, -verticalOffset + PositionCollider.radius, ObstacleLayer );

				for( int j = 0; j < hitsNumber; j++ )
				{
					RaycastHit2D hit = m_collisionResults[j];

					if( hit.fraction > 0 )
					{
						float normalAngle = Vector3.Angle( hit.normal, Vector3.up );

						if( normalAngle < 60 )
						{
							float distance = surfaceYOrigin - hit.point.y;

							if( distance < -verticalOffset )
							{
								if( distance < minNormalAngle )
								{
									// minNormalAngle stores the smallest gap found so far, so the
									// nearest ground below wins.
									minNormalAngle = distance;
									groundObstacle = hit;
									groundYOrigin = surfaceYOrigin;
								}

								// Verifica para detectar se a colisão vertical é causada pelo offset horizontal, para então
								// fazer uma verificacao de largura maxima que a bola pode cair do objeto
								if( i == ( VerticalRaycastCount - 1 ) / 2 )
									hitGroundAtOriginXPosition = true;
							}
						}
					}
				}
			}

			// Detecta colisão vertical
			if( groundObstacle )
			{
				// The centre ray missed while the ball was grounded, so only an edge touched
				// ground. The width probes may pick a higher surface and set m_hasGround, which
				// skips the landing branch below.
				if( !hitGroundAtOriginXPosition && lastHasGround )
					checkFallMinWidth( verticalOffset, ref frameOffset, groundObstacle.point.y );
				
				if( !m_hasGround )
				{
					// Snaps the step so the circle's bottom rests on the hit point.
					frameOffset.y = groundObstacle.point.y - groundYOrigin;
					m_hasGround = true;
					m_groundSlope = Vector3.Angle( groundObstacle.normal, Vector3.up );
					m_groundSlopeDirection = groundObstacle.normal.x < 0 ? -1 : ( groundObstacle.normal.x > 0 ? 1 : 0 );
					// Sound and camera shake play only when landing from the air, not while
					// staying grounded.
					if( !lastHasGround )
					{
						ReachGroundEmitter.Play();
						shake();
					}
				}
			}
			else if( lastHasGround )
				checkFallMinWidth( verticalOffset, ref frameOffset, float.NegativeInfinity );

			Position += frameOffset;
			// Vertical speed is rebuilt from the actual move, so a landing or snap leaves no stale
			// speed. It is skipped at zero delta to avoid dividing by zero.
			if( Time.deltaTime != 0 )
			{
				if( m_hasGround )
					m_velocity.y = 0;
				else m_velocity.y = frameOffset.y / Time.deltaTime;
			}
				
			// Spins by the arc length travelled: with radius 0.5 the perimeter is about 3.14, so
			// moving 0.314 units right turns -36 degrees.
			BodyTransform.Rotate( Vector3.forward, -frameOffset.x / m_circlePerimeter * 360f );

			if( hitObstacle )
			{
				// A wall bounce keeps the speed and flips the direction.
				m_velocity.x = -m_velocity.x;
				hitObstacle = false;
			}

			if( m_hasGround )
			{
				LoopEmitter.SetParameter( PARAM_NAME_BALL, .2f );
				ShadowRenderer.enabled = true;
				ShadowTransform.localPosition = Vector2.zero;
			}
			else {
				LoopEmitter.SetParameter( PARAM_NAME_BALL, 0 );
				// Airborne: the shadow goes to the first obstacle within 20 units below the ball's
				// transform, and is hidden if there is none.
				RaycastHit2D hit = Physics2D.Raycast( m_transform.position, Vector2.down, 20, ObstacleLayer );
				if( hit )
				{
					ShadowRenderer.enabled = true;
					ShadowTransform.position = hit.point;
				}
				else ShadowRenderer.enabled = false;
			}
		}

		public override void Run ()
		{
			base.Run ();

			if( m_lifeSpanTimer > LifeSpan )
				return;

			// Lifetime runs out here; impact then pushes the timer past LifeSpan, so later calls
			// return early.
			m_lifeSpanTimer += Time.deltaTime;
			if( m_lifeSpanTimer > LifeSpan )
				impact();

			// Desabilita o corpo da bola quando fora da tela
			if( !m_explosionEnabled )
			{
				// Spine updates are switched off while the ball is off screen, except during the
				// explosion, which must keep playing to reach its completion event.
				bool isVisible = BodyRenderer.isVisible;
				if( m_bodyIsEnabled != isVisible )
				{
					m_bodyIsEnabled = isVisible;
					Body.enabled = isVisible;
				}
			}
		}

		private void impact ()
		{
			if( !m_impact )
			{
				ShadowRenderer.enabled = false;
				LoopEmitter.Stop();
				DestructionEmitter.Play();
				PositionCollider.enabled = false;
				LethalZone.enabled = false;
				m_explosionEnabled = true;
				// Pushes the timer past LifeSpan so both update methods stop and OnTriggerEnter2D
				// ignores further contacts.
				m_lifeSpanTimer = LifeSpan + 1;
				// Clears the rolling spin so the explosion plays upright, and re-enables Body in
				// case it was culled off screen.
				BodyTransform.eulerAngles = new Vector3( 0, 0, 0 );
				Body.enabled = true;
				Body.state.SetAnimation( 0, ANIMATION_NAME_EXPLOSION, false );
				// The completion handler finishes the teardown and unsubscribes itself.
				Body.state.Complete += OnAnimationCompleteEventHandler;
				shake();
				m_impact = true;
			}
		}

		private void shake ()
		{
			float distance = Vector3.Distance( Player.Singleton.Position, Position );

			if( distance < 25 )
			{
				// Linear falloff: at 10 units from the player the intensity is 0.6, giving a 0.3
				// shake on each axis for 0.15 s; at 25 units or more there is none.
				float intensity = 1f - distance / 25;
				InSceneSingleton<GameManager>.Singleton.MainCamera.ShakeShakeShake( new Vector2( intensity * .5f, intensity * .5f ), .15f, false, Vector2.zero,
				                                                                    EEasingType.Linear );
			}
		}

		void OnAnimationCompleteEventHandler( Spine.TrackEntry trackEntry )
		{
			if( trackEntry.Animation.Name == ANIMATION_NAME_EXPLOSION )
			{
				Body.state.Complete -= OnAnimationCompleteEventHandler;
				// Moves the finished explosion 10000 units up and left, then deactivates the
				// object a second later through Invoke.
				Position += Vector3.up * 10000f + Vector3.left * 10000;
				Invoke( METHOD_DISABLE_GAMEOBJECT, 1f );
			}
		}

		void disableGameObject ()
		{
			gameObject.SetActive( false );
		}

		/// <summary>
		/// Looks for ground under both edges of the ball after its horizontal move. For each side
		/// it tries each FallMinWidth in order and stops at the first width that finds ground.
		/// Across both sides it keeps the highest hit, the one with the smallest fraction.
		/// </summary>
		private void checkFallMinWidth (float verticalOffset, ref Vector3 frameOffset, float groundY)
		{
			// Uma normal encontrada nas duas verificações, significa que a ponta da bola toca na superficie, dessa forma, 
			// concidenta a colisão.
			int normalFoundQuant = 0;

			RaycastHit2D hit = new RaycastHit2D();
			float minFraction = float.PositiveInfinity;

			for( int i = 0; i < 2; i++ )
			{
				for( int j = 0; j < FallMinWidth.Length; j++ )
				{
					float width = FallMinWidth[j];
					bool hitGround = false;
					// i picks the side: 0 puts the probe at the centre minus width/2, and 1 at the
					// centre plus width/2.
					Vector2 rayOrigin = new Vector2( frameOffset.x + Position.x + PositionCollider.offset.x - width * .5f + Mathf.Lerp( 0, width, i ), 
					                                 Position.y + PositionCollider.offset.y );

					int hitsNumber = Physics2D.RaycastNonAlloc( rayOrigin, Vector2.down, m_collisionResults, -verticalOffset + PositionCollider.radius, ObstacleLayer );

					for( int k = 0; k < hitsNumber; k++ )
					{
						RaycastHit2D collision = m_collisionResults[k];

						if( collision.fraction > 0 )
						{
							float normalAngle = Vector3.Angle( collision.normal, Vector3.up );

							if( normalAngle < 60 )
							{
								// The gap here is measured from the circle's lowest point, not
								// from the circle edge above the probe.
								float distance = Position.y + PositionCollider.offset.y - PositionCollider.radius - collision.point.y;

								if( distance < -verticalOffset )
								{
									// Um raycast coletou uma colisão com angulo valido
									hitGround = true;
									// Finaliza as verificações das larguras restantes
									j = FallMinWidth.Length;
									if( collision.fraction < minFraction )
									{
										hit = collision;
										minFraction = collision.fraction;
									}
								}
							}
						}
					}

					if( hitGround )
						normalFoundQuant++;
				}
 			}

			// Finaliza a colisão com o chão
			if( normalFoundQuant > 0 )
			{
				// Nesse caso, ignora a reticência com o chão.
				if( hit.point.y >= groundY - .01f )
				{
					// Only a surface at least as high as the ground the main rays found, within
					// 0.01, replaces it; with negative infinity any hit is taken, and the ball's
					// bottom snaps onto it.
					m_hasGround = true;
					frameOffset.y = hit.point.y - ( Position.y + PositionCollider.offset.y - PositionCollider.radius );
					m_groundSlope = Vector3.Angle( hit.normal, Vector3.up );
					m_groundSlopeDirection = hit.normal.x < 0 ? -1 : ( hit.normal.x > 0 ? 1 : 0 );
				}
			}
		}

		private void OnTriggerEnter2D (Collider2D collider)
		{
			if( !triggerEnterEnabled )
				return;
			
			// Only live balls react; touching another ball explodes both, and impact's guard keeps
			// the second call from restarting an explosion.
			if( m_lifeSpanTimer < LifeSpan )
			{
				// Colidiu com outra bola
				IndianaBalls balls = collider.GetComponent<IndianaBalls>();

				if( balls )
				{
					impact();
					balls.impact();
				}
			}
		}
	}
}
