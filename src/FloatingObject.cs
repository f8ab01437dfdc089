/*
 * Makes an object bob and sway around its starting local pose. Start picks a random amplitude and
 * phase speed for each axis between the Min and Max inspector values. Each Update writes the start
 * position plus the sine of the current phase times that amplitude, then advances the phase by its
 * speed times Factor-scaled frame time. Rotation works the same way on the local Euler angles,
 * with its own per-axis amplitudes and speeds. Unity's visibility callbacks switch the component
 * off while its renderer is not seen, so the sway pauses offscreen.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class FloatingObject : MonoBehaviour
    {
        /// <summary>
        /// Amplitude range in local units per axis; Start settles on one value between MinOffset
        /// and MaxOffset for each axis.
        /// </summary>
        public Vector2 MinOffset = new Vector2(0.05f, 0.05f);
        public Vector2 MaxOffset = new Vector2(0.2f, 0.2f);
        public float MinPhaseSpeed = 1f;
        public float MaxPhaseSpeed = 2f;

        /// <summary>
        /// Rotation amplitude range in degrees per axis; the zero defaults leave rotation
        /// unchanged.
        /// </summary>
        public Vector3 RotationMin = new Vector3(0f, 0f, 0f);
        public Vector3 RotationMax = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// Phases feed Mathf.Sin directly, so speeds are radians per second of scaled time; with
        /// these defaults one rotation cycle lasts between about 3.1 and 6.3 seconds.
        /// </summary>
        public Vector3 RotationPhaseMinSpeed = new Vector3(1f, 1f, 1f);
        public Vector3 RotationPhaseMaxSpeed = new Vector3(2f, 2f, 2f);

        protected Vector2 m_offset;
        protected float m_xPhaseSpeed;
        protected float m_yPhaseSpeed;

        protected Vector3 m_startPosition;
        protected float m_currentXPhase;
        protected float m_currentYPhase;

        protected Vector3 m_rotationOffset;
        protected Vector3 m_rotationPhaseSpeed;

        protected Vector3 m_startRotation;
        protected Vector3 m_currentRotationPhase;

        private Transform m_cachedTransform;
        /// <summary>
        /// Multiplier on elapsed time for every phase: 0 freezes the motion in place and 2 doubles
        /// its speed. Start resets it to 1, so a value set before Start is overwritten.
        /// </summary>
        public float Factor
        {
            get;
            set;
        }

        protected virtual void Start()
        {
            Factor = 1f;
            m_cachedTransform = GetComponent<Transform>();

            // The base pose is captured once and every Update rebuilds the transform from it, so
            // any other change to this local position or rotation is overwritten each frame.
            m_startPosition = transform.localPosition;
            m_startRotation = transform.localEulerAngles;

            m_offset = new Vector2(Mathf.Lerp(MinOffset.x, MaxOffset.x, UnityEngine.Random.Range(0f, 1f)), Mathf.Lerp(MinOffset.y, MaxOffset.y, UnityEngine.Random.Range(0f, 1f)));
            m_xPhaseSpeed = Mathf.Lerp(MinPhaseSpeed, MaxPhaseSpeed, UnityEngine.Random.Range(0f, 1f));
            m_yPhaseSpeed = Mathf.Lerp(MinPhaseSpeed, MaxPhaseSpeed, UnityEngine.Random.Range(0f, 1f));

            m_rotationOffset = new Vector3(Mathf.Lerp(RotationMin.x, RotationMax.x, UnityEngine.Random.Range(0f, 1f)),
                Mathf.Lerp(RotationMin.y, RotationMax.y, UnityEngine.Random.Range(0f, 1f)),
                Mathf.Lerp(RotationMin.z, RotationMax.z, UnityEngine.Random.Range(0f, 1f)));

            m_rotationPhaseSpeed.x = Mathf.Lerp(RotationPhaseMinSpeed.x, RotationPhaseMaxSpeed.x, UnityEngine.Random.Range(0f, 1f));
            m_rotationPhaseSpeed.y = Mathf.Lerp(RotationPhaseMinSpeed.y, RotationPhaseMaxSpeed.y, UnityEngine.Random.Range(0f, 1f));
            m_rotationPhaseSpeed.z = Mathf.Lerp(RotationPhaseMinSpeed.z, RotationPhaseMaxSpeed.z, UnityEngine.Random.Range(0f, 1f));

            // Starts disabled when a renderer exists but is not visible yet, and OnBecameVisible
            // turns it back on. Without a Renderer these callbacks never arrive, so the component
            // keeps updating.
            Renderer renderer = GetComponent<Renderer>();
            if (renderer && !renderer.isVisible)
            {
                enabled = false;
            }
        }

        protected virtual void Update()
        {
            // Phases start at zero, so the first frame puts the object exactly at its start pose.
            Vector3 newPosition = m_startPosition;
            newPosition.x += Mathf.Sin(m_currentXPhase) * m_offset.x;
            newPosition.y += Mathf.Sin(m_currentYPhase) * m_offset.y;
            m_cachedTransform.localPosition = newPosition;

            Vector3 newRotation = m_startRotation;
            newRotation.x += Mathf.Sin(m_currentRotationPhase.x) * m_rotationOffset.x;
            newRotation.y += Mathf.Sin(m_currentRotationPhase.y) * m_rotationOffset.y;
            newRotation.z += Mathf.Sin(m_currentRotationPhase.z) * m_rotationOffset.z;
            m_cachedTransform.localEulerAngles = newRotation;

            // Phases advance after the pose is written, so each frame shows the phase reached at
            // the end of the previous frame.
            float dt = Factor * Time.deltaTime;
            m_currentXPhase += m_xPhaseSpeed * dt;
            m_currentYPhase += m_yPhaseSpeed * dt;

            m_currentRotationPhase.x += m_rotationPhaseSpeed.x * dt;
            m_currentRotationPhase.y += m_rotationPhaseSpeed.y * dt;
            m_currentRotationPhase.z += m_rotationPhaseSpeed.z * dt;
        }

        private void OnBecameVisible()
        {
            enabled = true;
        }

        private void OnBecameInvisible()
        {
            enabled = false;
        }
    }
}
