/*
 * A marker that follows a target position. Setting TargetPosition on a hidden marker schedules
 * Show after Index × 0.1 s, so markers pop in one after another. Show activates the marker at the
 * position and plays the pop sound. Hide cancels any pending Show and deactivates the marker.
 * While active, Run eases the marker toward the latest position.
 */
using UnityEngine;
namespace Pankapu
{
	public class ArdourChargedBowTargeting :AnimatorController 
	{
        #region Fields

        public FMODUnity.StudioEventEmitter PopEmitter;
        public float MovementSpeed = 40;

		/// <summary>
		/// Stops a new Show from being scheduled every frame while one is already pending; Hide and
		/// Show clear it.
		/// </summary>
		bool m_invokeSet;
        Vector3 m_targetPosition;

        #endregion

        #region Properties

        public int Index { get; set; }
        public Vector3 TargetPosition
        {
            get
            {
                return m_targetPosition;
            }
            set
            {
                m_targetPosition = value;
                if (!gameObject.activeSelf&&!m_invokeSet)
                {
					m_invokeSet = true;
                    // For example, Index 3 waits 0.3 s. Invoke finds the method by its string
                    // name, so renaming Show breaks it.
                    Invoke("Show", Index * .1f);
                }
            }
        }

        #endregion

        #region Targeting Behavior
        protected override void OnDestroy()
        {
            base.OnDestroy();
            PopEmitter = null;
        }
        public override void Run()
        {
            base.Run();
            // Moves MovementSpeed × deltaTime of the remaining gap each frame. For example, 40 ×
            // 0.016 covers 0.64 of it. Lerp clamps t at 1, so frames longer than 0.025 s snap the
            // marker to the target.
            Position = Vector3.Lerp(Position, m_targetPosition, MovementSpeed * Time.deltaTime);
        }

		public void Hide ()
		{
			m_invokeSet = false;
			// CancelInvoke with no arguments cancels every pending Invoke on this component.
			CancelInvoke ();
			gameObject.SetActive (false);
		}

        public void Show ()
        {
            if (!gameObject.activeSelf)
            {
				m_invokeSet = false;
                gameObject.SetActive(true);
                // Snaps to the target on appearing, so the marker does not slide in from its old
                // spot.
                Position = m_targetPosition;
                PopEmitter.Play();
            }
        }

		#endregion
	}
}
