/*
 * Fakes travel by scrolling layers instead of moving the scene. Each Run scrolls quad parallax
 * layers and slides other parallax objects at speeds scaled by OverallFactor, and wraps objects
 * that drift too far. It also sways a GameCamera on a sine path around its position at enable
 * time. OverallFactor can be eased over time, which speeds up or slows every layer at once.
 */
using UnityEngine;
using System.Collections.Generic;
using EEasingType = Pankapu.Helper.Math.EEasingType;

namespace Pankapu
{
    public class FakeParallax : GameElement
    {
        [System.Serializable]
        public class QuadItem
        {
            public QuadParallax Target;
            public Vector2 Speed;
        }

        [System.Serializable]
        public class OtherItem
        {
            public Parallax Target;
            public Vector3 Speed;
            public Vector2 LoopSize;

            public Vector3 InitialPosition { get; set; }
        }

        public List<QuadItem> Quads;
        public List<OtherItem> Others;

        [Header("Camera")]
        public GameCamera Camera;
        public Vector2 CameraSpeed;
        public Vector2 CameraOffset;

        Vector2 m_initialCameraPosition;
        Vector2 m_cameraProgress;

        public float OverallFactor = 1f;

        bool m_tweenEnabled;
        float m_tweenTimer;
        float m_tweenStartValue;
        float m_tweenModifierValue;
        float m_tweenDuration;
        EEasingType m_tweenEasing;

        // ##### GameElement
        protected override void OnEnable()
        {
            base.OnEnable();

            m_initialCameraPosition = Camera.transform.position;
            // This counter is paired with the decrement in OnDisable, so it stays balanced across
            // repeated enables.
            Camera.InstantPositionUpdate++;

            for (int i = 0; i < Others.Count; i++)
            {
                OtherItem other = Others[i];
                other.InitialPosition = other.Target.transform.position;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Camera.InstantPositionUpdate--;
        }

        // ##### Public Methods
        public void TweenOverallFactor(float targetValue, float duration, EEasingType easing)
        {
            m_tweenEnabled = true;
            m_tweenTimer = 0f;
            m_tweenStartValue = OverallFactor;
            // Stored as a change from the current factor, so a tween started mid-tween begins from
            // wherever the factor is now.
            m_tweenModifierValue = targetValue - m_tweenStartValue;
            m_tweenDuration = duration;
            m_tweenEasing = easing;
        }

        // ##### GameElement
        public override void Run()
        {
            base.Run();

            // Tween
            if (m_tweenEnabled)
            {
                m_tweenTimer += Time.deltaTime;
                OverallFactor = Helper.Math.Ease(m_tweenEasing, m_tweenTimer, m_tweenStartValue, m_tweenModifierValue, m_tweenDuration, true);
                // The tween runs once more in the frame the timer passes the duration, so the last
                // Ease call sees a time at or past the duration.
                m_tweenEnabled = m_tweenTimer <= m_tweenDuration;
            }

            // Quads
            for (int i = 0; i < Quads.Count; i++)
            {
                QuadItem quad = Quads[i];
                quad.Target.UpdateParallax(quad.Speed * Time.deltaTime * OverallFactor);
            }

            // Others
            for (int i = 0; i < Others.Count; i++)
            {
                OtherItem other = Others[i];

                // Speed
                Vector3 pos = other.Target.Position;
                pos += other.Speed * Time.deltaTime * OverallFactor;

                // Check X loop
                float distanceX = other.Target.Position.x - other.InitialPosition.x;
                if (Mathf.Abs(distanceX) > other.LoopSize.x && other.LoopSize.x > 0f)
                {
                    if (distanceX > 0f)
                    {
                        // The jump covers the overshoot plus one main camera view width, landing
                        // one width past the start on the other side. For example, LoopSize 10,
                        // distance 12, size 5 and aspect 1.6 give a shift of 10 + (2 + 16) = 28,
                        // ending 16 left of the start.
                        pos.x -= other.LoopSize.x + (Mathf.Abs(distanceX) - other.LoopSize.x + InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.orthographicSize * 2f * InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.aspect);
                    }
                    else
                    {
                        pos.x += other.LoopSize.x + (Mathf.Abs(distanceX) - other.LoopSize.x + InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.orthographicSize * 2f * InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.aspect);
                    }
                }

                // Check Y loop
                float distanceY = other.Target.Position.y - other.InitialPosition.y;
                if (Mathf.Abs(distanceY) > other.LoopSize.y && other.LoopSize.y > 0f)
                {
                    if (distanceY > 0f)
                    {
                        // The vertical wrap works the same way but uses the view height, which is
                        // twice the orthographic size.
                        pos.y -= other.LoopSize.y + (Mathf.Abs(distanceY) - other.LoopSize.y + InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.orthographicSize * 2f);
                    }
                    else
                    {
                        pos.y += other.LoopSize.y + (Mathf.Abs(distanceY) - other.LoopSize.y + InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.orthographicSize * 2f);
                    }
                }

                // Update position
                other.Target.Position = pos;
            }

            // Camera
            m_cameraProgress += CameraSpeed * Time.deltaTime;
            // The sway is absolute: each axis swings within ±CameraOffset around the position
            // recorded in OnEnable, at rates set by CameraSpeed.
            Camera.FixedPosition = m_initialCameraPosition + new Vector2(Mathf.Sin(m_cameraProgress.x) * CameraOffset.x, Mathf.Sin(m_cameraProgress.y) * CameraOffset.y);
        }
    }
}
