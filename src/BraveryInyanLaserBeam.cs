/*
 * A beam weapon that stretches from its position to the edge of the camera view. It animates a
 * sprite-sheet texture on each LineRenderer and sizes a box collider to the beam. Activation shows
 * the bodies with the attack materials and starts the attack and texture timers. Run advances the
 * attack timer; once AttackDuration passes, it swaps to the end materials and deactivates. The
 * texture timer keeps stepping frames on the end grid until the end animation completes and the
 * bodies are hidden. resizeHitbox runs on activation and on every attacking frame, scaling the
 * lengths by an eased factor of the attack timer.
 */
using UnityEngine;
using System;
using Pankapu.Helper;
using Math = Pankapu.Helper.Math;

namespace Pankapu
{
    public class BraveryInyanLaserBeam : HittingWeapon
    {
        #region Public members
        /// <summary>
        /// Seconds after activation before the beam switches to its end materials and deactivates.
        /// </summary>
        public float            AttackDuration = 1.0f;
        /// <summary>
        /// Materials and MaterialsEnd are indexed like Bodies, one entry per body.
        /// </summary>
        public LineRenderer[]   Bodies;
        public BoxCollider2D    Collider;
        public GameObject       StartFX;
        public Transform        Direction;

        [Header( "AttackTexture" )]
        public Material[]		Materials;
        /// <summary>
        /// Columns (x) and rows (y) of the attack sprite sheet.
        /// </summary>
        public Vector2			TextureTile;
        public float			TextureFPS = 20.0f;

        [Header( "EndTexture" )]
        public Material[]		MaterialsEnd;
        /// <summary>
        /// Grid of the end sprite sheet; its y value is also the frame count after which the
        /// deactivated beam is hidden.
        /// </summary>
        public Vector2			TextureEndTile = Vector2.one;
        public float			TextureEndFPS = 20.0f;
        #endregion

        #region Private members
        private bool m_textureTimerEnabled;
        private float m_textureTimer;
        private int m_textureCurrentFrame;

        private bool m_timerEnabled;
        private float m_timer;
        #endregion

        #region Properties
        /// <summary>
        /// The setter uses the attack grid while activated and the end grid otherwise, reading
        /// frames left to right from the top row. Example: a 4x2 grid at frame 5 gives column 1, so
        /// x offset 0.25; row floor(5/4) = 1, so y offset 1 - 2*0.5 = 0.
        /// </summary>
        private int TextureCurrentFrame {
            get {
                return m_textureCurrentFrame;
            }
            set {
                m_textureCurrentFrame = value;

                Vector2 texTile = IsActivated ? TextureTile : TextureEndTile;
                Vector2 normalizedCell = new Vector2( 1.0f / texTile.x, 1.0f / texTile.y );
                foreach ( LineRenderer body in Bodies ) {
                    body.material.SetTextureOffset( "_MainTex", new Vector2( m_textureCurrentFrame % texTile.x * normalizedCell.x, 1.0f - ( Mathf.Floor( m_textureCurrentFrame / texTile.x ) + 1.0f ) * normalizedCell.y ) );
                    body.material.SetTextureScale( "_MainTex", new Vector2( 1.0f / texTile.x, 1.0f / texTile.y ) );
                }
            }
        }
        #endregion

        #region UnityFunctions
        protected override void OnDestroy() {
            base.OnDestroy();

            Bodies = null;
            Collider = null;
            StartFX = null;
            Direction = null;

            Materials = null;
            MaterialsEnd = null;
        }
        #endregion

        #region Weapon
        /// <summary>
        /// Also stops texture stepping, so Run no longer advances frames for hidden bodies.
        /// </summary>
        private void hideBody() {
            m_textureTimerEnabled = false;
            foreach ( LineRenderer body in Bodies ) {
                body.gameObject.SetActive( false );
            }
        }

        protected override void onAttackEndIndicatorImpl() {
            base.onAttackEndIndicatorImpl();

            hideBody();
        }

        /// <summary>
        /// The hitbox is sized with the timer at zero before the bodies are shown.
        /// TextureCurrentFrame is assigned through the property so the freshly set materials get
        /// the frame 0 offset.
        /// </summary>
        protected override void onWeaponActivationImpl() {
            base.onWeaponActivationImpl();

            StartFX.SetActive( true );

            m_timerEnabled = true;
            m_timer = 0.0f;

            resizeHitbox();
            for ( int i = 0; i < Bodies.Length; ++i ) {
                LineRenderer body = Bodies[i];
                body.material = Materials[i];
                body.gameObject.SetActive( true );
            }
            m_textureTimerEnabled = true;
            m_textureTimer = 0.0f;
            TextureCurrentFrame = 0;
        }

        protected override void onWeaponDesactivationImpl() {
            base.onWeaponDesactivationImpl();

            StartFX.SetActive( false );
        }

        public override void Run() {
            base.Run();

            if ( IsAttacking ) {
                bool endTextureDisplayed = false;
                if ( m_timerEnabled ) {
                    m_timer += Time.deltaTime;
                    if ( m_timer > AttackDuration ) {
                        m_timerEnabled = false;
                        for ( int i = 0; i < Bodies.Length; ++i ) {
                            LineRenderer body = Bodies[i];
                            body.material = MaterialsEnd[i];
                        }
                        // Carries the time past AttackDuration into the end animation, minus this
                        // frame's delta, which the step below adds back. Example: duration 1,
                        // timer 1.03 and delta 0.02 give 0.01, then 0.03 after the step.
                        m_textureTimer = m_timer - ( AttackDuration + Time.deltaTime );
                        // Written to the field directly; the offset is applied below through the
                        // property, after Desactivate.
                        m_textureCurrentFrame = 0;
                        endTextureDisplayed = true;
                        Desactivate();
                    }
                }
                if ( m_textureTimerEnabled ) {
                    m_textureTimer += Time.deltaTime;
                    float textureFPS = IsActivated ? TextureFPS : TextureEndFPS;
                    // Advances by whole elapsed frames and keeps the remainder. Example: at 20 FPS
                    // a timer of 0.12 advances 2 frames and leaves 0.02.
                    int textureAdvancement = Mathf.FloorToInt( textureFPS * m_textureTimer );
                    if ( textureAdvancement > 0 ) {
                        TextureCurrentFrame += textureAdvancement;
                        m_textureTimer -= textureAdvancement * ( 1.0f / textureFPS );
                    }
                    else if ( endTextureDisplayed ) {
                        TextureCurrentFrame = m_textureCurrentFrame;
                    }
                    // After deactivation, reaching TextureEndTile.y frames hides the bodies.
                    if ( TextureCurrentFrame >= TextureEndTile.y && !IsActivated ) {
                        hideBody();
                    }
                }
                resizeHitbox();
            }
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Casts a ray from Position toward Direction against the four screen edges in world space.
        /// The first edge hit sets the beam end; the left and right edges are tried first.
        /// </summary>
        private void resizeHitbox() {
            GameCamera gameCamera = GameManager.Singleton.MainCamera;
            Camera phyCamera = gameCamera.Camera;

            float halfScreenV = phyCamera.orthographicSize;
            float halfScreenH = halfScreenV * phyCamera.aspect;
            float alpha = Math.Ease( Math.EEasingType.QuadraticIn, m_timer, 0.0f, 1.0f, 0.25f, true );

            Vector3 direction = ( Direction.position - Position ).normalized;
            Vector3 topLeftCorner = gameCamera.CachedTransform.TransformPoint( new Vector3( -halfScreenH, halfScreenV ) );
            Vector3 topRightCorner = gameCamera.CachedTransform.TransformPoint( new Vector3( halfScreenH, halfScreenV ) );
            Vector3 bottomLeftCorner = gameCamera.CachedTransform.TransformPoint( new Vector3( -halfScreenH, -halfScreenV ) );
            Vector3 bottomRightCorner = gameCamera.CachedTransform.TransformPoint( new Vector3( halfScreenH, -halfScreenV ) );
            Vector2 intersectionWithScene;
            if ( !Math.RayIntersectionWithSegment( Position, direction, topLeftCorner, bottomLeftCorner, out intersectionWithScene )
                && !Math.RayIntersectionWithSegment( Position, direction, topRightCorner, bottomRightCorner, out intersectionWithScene )
                && !Math.RayIntersectionWithSegment( Position, direction, bottomLeftCorner, bottomRightCorner, out intersectionWithScene )
                && !Math.RayIntersectionWithSegment( Position, direction, topLeftCorner, topRightCorner, out intersectionWithScene ) ) { // In case we're stuck
                // Fallback end point: the screen edge on the facing side, at the weapon's height.
                intersectionWithScene = new Vector2( LookingToTheRight ? gameCamera.Position.x + halfScreenH : gameCamera.Position.x - halfScreenH, Position.y );
            }

            float rayLength = ( intersectionWithScene - (Vector2)Position ).magnitude;
            // The drawn texture runs 26% past the hit point; for example a 10-unit ray gives a
            // 12.6-unit texture.
            float texLength = rayLength + rayLength * 0.26f;
            rayLength *= alpha;
            texLength *= alpha;

            for ( int i = 0; i < Bodies.Length; ++i ) {
                LineRenderer body = Bodies[i];
                body.SetPosition( 0, Position );
                body.SetPosition( 1, Position + direction * texLength );
            }
            Collider.size = new Vector2( rayLength, Collider.size.y );
            // Offsetting by half the width makes the box start at the weapon and extend along its
            // local x axis.
            Collider.offset = new Vector2( Collider.size.x / 2.0f, Collider.offset.y );
        }
        #endregion
    }
}
