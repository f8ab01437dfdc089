/*
 * Draws and drives a laser beam that aims, fires across the screen, then plays a closing animation
 * before hiding. The indicator step fixes a first direction toward Target plus TargetOffset and
 * shows the Targeting marker. Activation swaps in the attack materials, shows the LineRenderer
 * bodies and starts both the attack timer and the sprite-sheet frame timer. Run, called while
 * attacking, turns the beam toward the target, switches to the end materials and calls Desactivate
 * after AttackDuration, and hides the bodies once the end frames have played. resizeHitbox is the
 * shared step that fits the bodies and the BoxCollider2D to the nearest edge of the camera view.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class KingGelatoLaserBeam : HittingWeapon
    {
        #region Fields
        public float AttackDuration = 1.0f;
        public float BeamRotationSpeed = 3.0f;
        public LineRenderer[] Bodies;
        public BoxCollider2D Collider;
        public GameObject StartFX;
        public Transform Targeting;
        public float TextureFPS = 20f;

        [Header("AttackTexture")]
        public Material[] Materials;
        public Vector2 TextureTile;
        public Vector2 TextureEndTile = Vector2.one;
        public float TextureEndFPS = 20f;

        [Header("EndTexture")]
        public Material[] MaterialsEnd;

        /// <summary>
        /// Unit direction of the beam; only x and y are rewritten while tracking, and resizeHitbox
        /// reads it on every call.
        /// </summary>
        private Vector3 m_beamDirection;
        /// <summary>
        /// Beam angle in degrees, stored by resizeHitbox and used by Run as the starting angle for
        /// the next turn toward the target.
        /// </summary>
        private float m_currentWorldRotation;
        private bool m_textureTimerEnabled;
        /// <summary>
        /// Seconds accumulated toward the next texture frame, brought back below one frame period
        /// after each step.
        /// </summary>
        private float m_textureTimer;
        private int m_textureCurrentFrame;
        /// <summary>
        /// Set only between activation and the end of AttackDuration; m_timer stops growing once
        /// this is cleared, which also freezes the length easing in resizeHitbox.
        /// </summary>
        private bool m_timerEnabled;
        private float m_timer;
        #endregion

        #region Properties
        public Transform Target { get; set; }

        public Vector3 TargetOffset { get; set; }

        private int TextureCurrentFrame
        {
            get { return m_textureCurrentFrame; }
            set
            {
                m_textureCurrentFrame = value;
                // The attack sheet layout applies while activated and the end sheet otherwise, so
                // the same frame index maps to different cells before and after Desactivate.
                Vector2 tile = IsActivated ? TextureTile : TextureEndTile;
                // Size of one cell in UV space, e.g. a 4x4 sheet gives 0.25 by 0.25.
                Vector2 textureTileVariation = new Vector2(1f / tile.x, 1f / tile.y);
                for (int i = 0; i < Bodies.Length; ++i)
                {
                    LineRenderer body = Bodies[i];
                    // The column comes from frame modulo tile.x and the row from frame / tile.x
                    // floored, so on a 4x4 sheet frame 5 gives an offset of (0.25, 0.5).
                    body.material.SetTextureOffset("_MainTex", new Vector2((m_textureCurrentFrame % tile.x) * textureTileVariation.x, 1.0f - (Mathf.Floor(m_textureCurrentFrame / tile.x) + 1) * textureTileVariation.y));
                    // The scale shrinks the visible texture to a single cell, so the offset above
                    // picks one frame.
                    body.material.SetTextureScale("_MainTex", new Vector2(1.0f / tile.x, 1.0f / tile.y));
                }
            }
        }
        #endregion

        #region Monobehaviour
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Bodies = null;
            Collider = null;
            StartFX = null;
            Targeting = null;
            Materials = null;
            Target = null;
        }
        #endregion

        #region Weapon Callback
        /// <summary>
        /// Stops frame stepping as well as hiding the bodies; it runs when the indicator ends and
        /// after the end frames finish.
        /// </summary>
        private void hideBody()
        {
            m_textureTimerEnabled = false;
            for (int i = 0; i < Bodies.Length; ++i)
            {
                LineRenderer body = Bodies[i];
                body.gameObject.SetActive(false);
            }
        }

        protected override void onAttackStartIndicatorImpl()
        {
            base.onAttackStartIndicatorImpl();

            // The direction is fixed here from the target's current position; after activation Run
            // turns it gradually instead of snapping.
            m_beamDirection = (Target.position + TargetOffset - Position).normalized;
            Targeting.position = Target.position + TargetOffset;
            Targeting.gameObject.SetActive(true);
        }

        protected override void onAttackEndIndicatorImpl()
        {
            base.onAttackEndIndicatorImpl();
            hideBody();
        }

        protected override void onWeaponActivationImpl()
        {
            base.onWeaponActivationImpl();

            Targeting.gameObject.SetActive(false);

            StartFX.SetActive(true);

            m_timerEnabled = true;
            m_timer = 0;

            // Sizes the beam before the bodies are shown, so the first visible frame already has
            // its computed length and angle.
            resizeHitbox();
            for (int i = 0; i < Bodies.Length; ++i)
            {
                LineRenderer body = Bodies[i];

                // Materials is indexed like Bodies, so it needs at least as many entries.
                body.material = Materials[i];
                body.gameObject.SetActive(true);
            }

            m_textureTimerEnabled = true;
            m_textureTimer = 0.0f;
            // Goes through the setter so the first cell's offset and scale are applied at once.
            TextureCurrentFrame = 0;
        }

        protected override void onWeaponDesactivationImpl()
        {
            base.onWeaponDesactivationImpl();
            StartFX.SetActive(false);
        }
        #endregion

        #region Me
        public override void Run()
        {
            base.Run();

            if (IsAttacking)
            {
                // Marks the frame in which the end materials were just assigned, so their tiling
                // is applied even when no frame step happens.
                bool isTextureTimerInited = false;

                if (m_timerEnabled)
                {
                    m_timer += Time.deltaTime;

                    if (m_timer > AttackDuration)
                    {
                        m_timerEnabled = false;
                        for (int i = 0; i < Bodies.Length; ++i)
                        {
                            LineRenderer body = Bodies[i];
                            body.material = MaterialsEnd[i];
                        }

                        // Time.deltaTime is added back in the texture step below, so the end
                        // animation starts with the time overshoot past AttackDuration; e.g.
                        // AttackDuration 1, m_timer 1.03 and deltaTime 0.016 give -0.016 here and
                        // 0.03 after the step.
                        m_textureTimer = m_timer - (AttackDuration + Time.deltaTime);
                        // Written to the field, not the property, so the offset is applied by the
                        // frame step or by the re-apply branch below.
                        m_textureCurrentFrame = 0;
                        isTextureTimerInited = true;

                        Desactivate();
                    }
                }

                if (m_textureTimerEnabled)
                {
                    m_textureTimer += Time.deltaTime;
                    float fps = IsActivated ? TextureFPS : TextureEndFPS;

                    // Whole frames elapsed; at 20 fps a timer of 0.12 s gives 2 frames and leaves
                    // 0.02 s carried over.
                    int increment = Mathf.FloorToInt(fps * m_textureTimer);
                    if (increment > 0)
                    {
                        TextureCurrentFrame += increment;
                        m_textureTimer -= increment * (1.0f / fps);
                    }
                    else if (isTextureTimerInited)
                    {
                        // Assigning the same index re-applies offset and scale with the tile that
                        // now matches the new materials.
                        TextureCurrentFrame = m_textureCurrentFrame;
                    }

                    // The end frames count as done once the index reaches TextureEndTile.y, and
                    // only after the beam is no longer activated.
                    if (TextureCurrentFrame >= TextureEndTile.y && !IsActivated)
                    {
                        hideBody();
                    }
                }

                if (IsActivated)
                {
                    float targetWorldRotation = Mathf.Atan2(Target.position.y + TargetOffset.y - Position.y, Target.position.x + TargetOffset.x - Position.x) * Mathf.Rad2Deg;
                    // MoveTowardsAngle limits the turn to BeamRotationSpeed degrees per second
                    // along the shorter way round, so the beam sweeps after a moving target; the
                    // result goes to radians for Cos and Sin.
                    float newWorldRotation = Mathf.MoveTowardsAngle(m_currentWorldRotation, targetWorldRotation, BeamRotationSpeed * Time.deltaTime) * Mathf.Deg2Rad;
                    m_beamDirection.x = Mathf.Cos(newWorldRotation);
                    m_beamDirection.y = Mathf.Sin(newWorldRotation);
                }

                resizeHitbox();
            }
        }

        private void resizeHitbox()
        {
            m_currentWorldRotation = Mathf.Atan2(m_beamDirection.y, m_beamDirection.x) * Mathf.Rad2Deg;

            GameCamera mainCamera = InSceneSingleton<GameManager>.Singleton.MainCamera;
            Camera cameraSetting = mainCamera.Camera;

            float cameraHalfHeight = cameraSetting.orthographicSize;
            float cameraHalfWidth = cameraHalfHeight * cameraSetting.aspect;

            Vector2 from = Position;
            bool isCollision = false;
            Vector2 collisionPoint = Vector2.zero;
            Vector2 lineCollisionPoint;
            // The beam is tested as a 1000-unit segment against the four edges of the orthographic
            // camera view.
            Vector3 lineEnd = Position + m_beamDirection * 1000;

            Vector2 cameraBL = new Vector2(mainCamera.Position.x - cameraHalfWidth, mainCamera.Position.y - cameraHalfHeight);
            Vector2 cameraTL = new Vector2(mainCamera.Position.x - cameraHalfWidth, mainCamera.Position.y + cameraHalfHeight);
            Vector2 cameraBR = new Vector2(mainCamera.Position.x + cameraHalfWidth, mainCamera.Position.y - cameraHalfHeight);
            Vector2 cameraTR = new Vector2(mainCamera.Position.x + cameraHalfWidth, mainCamera.Position.y + cameraHalfHeight);

            // Only edges the beam heads toward are tested, e.g. a negative x direction checks the
            // left edge and never the right one; each later hit replaces the current one only if
            // nearer the origin, so a diagonal beam ends at the first edge it crosses.
            if (m_beamDirection.x < 0 && Helper.Math.LinesIntersection(Position, lineEnd, cameraBL, cameraTL, false, out lineCollisionPoint))
            {
                collisionPoint = lineCollisionPoint;
                isCollision = true;
            }
            if (m_beamDirection.y < 0 && Helper.Math.LinesIntersection(Position, lineEnd, cameraBL, cameraBR, false, out lineCollisionPoint))
            {
                if (!isCollision || (isCollision && (collisionPoint - from).magnitude > (lineCollisionPoint - from).magnitude))
                {
                    collisionPoint = lineCollisionPoint;
                    isCollision = true;
                }
            }
            if (m_beamDirection.x > 0 && Helper.Math.LinesIntersection(Position, lineEnd, cameraBR, cameraTR, false, out lineCollisionPoint))
            {
                if (!isCollision || (isCollision && (collisionPoint - from).magnitude > (lineCollisionPoint - from).magnitude))
                {
                    collisionPoint = lineCollisionPoint;
                    isCollision = true;
                }
            }
            if (m_beamDirection.y > 0 && Helper.Math.LinesIntersection(Position, lineEnd, cameraTL, cameraTR, false, out lineCollisionPoint))
            {
                if (!isCollision || (isCollision && (collisionPoint - from).magnitude > (lineCollisionPoint - from).magnitude))
                {
                    collisionPoint = lineCollisionPoint;
                    isCollision = true;
                }
            }

            // Eased factor taken from m_timer that scales both the drawn length and the collider
            // length.
            float multiplier = Helper.Math.Ease(Helper.Math.EEasingType.QuadraticIn, m_timer, 0, 1.0f, 0.25f, true);

            //LineRender
            float distance = Vector2.Distance(collisionPoint, Position);
            for (int i = 0; i < Bodies.Length; ++i)
            {
                LineRenderer body = Bodies[i];
                body.SetPosition(0, Position);
                // The drawn beam runs 30% past the screen edge, e.g. a 20-unit distance gives 26
                // units before the easing factor.
                float bodyDistance = distance + (distance * 0.3f);
                bodyDistance *= multiplier;
                Vector3 bodyTo = Position + m_beamDirection * bodyDistance;
                body.SetPosition(1, bodyTo);
            }

            //Collider
            float angle = Mathf.Atan2(m_beamDirection.y, m_beamDirection.x) * Mathf.Rad2Deg;
            // The collider covers only the distance to the edge, without the 30% extension.
            Collider.size = new Vector2(distance * multiplier, Collider.size.y);
            // Offsetting by half the width makes the box start at the beam origin and extend along
            // local x, which the rotation below turns onto the beam direction.
            Collider.offset = new Vector2(Collider.size.x / 2, Collider.offset.y);

            Transform trans = StartFX.transform;
            Vector3 rot = new Vector3(0, 0, angle);
            Collider.transform.eulerAngles = rot;
            trans.eulerAngles = rot;
        }
        #endregion
    }
}
