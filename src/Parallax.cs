using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Moves a layer by a fraction of the camera motion each late run, using the difference from
    /// the last seen camera position.
    /// </summary>
    [ExecuteInEditMode]
    public class Parallax : GameElement
    {
        public GameCamera GameCamera;

        /// <summary>
        /// GameCamera transform that will be used to know if the parallax need to move
        /// </summary>
        public Transform GameCameraTransform;

        /// <summary>
        /// Transform of the parallax that will be 
        /// </summary>
        public Transform Transform;

        /// <summary>
        /// The speed ratio in x and y axis.
        /// a ratio of 1 means the parallax move at the same speed as the camera.
        /// a ratio of 0 means the parallax doesn't move.
        /// </summary>
        public Vector2 SpeedRatio = Vector2.one;
        private Vector2 m_positionMulitplier;

        /// <summary>
        /// Save a reference of the camera position that is used to know if the parallax need to move.
        /// </summary>
        private Vector2 m_previousCameraPosition = Vector2.zero;

        /// <summary>
        /// Indicate if parallax positining should be computed automatically.
        /// </summary>
        public bool AutoCompute = true;

        protected override void Awake()
        {
            base.Awake();
            Initialize();
        }

        /// <summary>
        /// Initialize the parallax component.
        /// </summary>
        public void Initialize( bool overrideCameraPosition = false, Vector3 cameraPosition = new Vector3() )
        {
            // Initial reference is the main camera, while later updates read GameCameraTransform,
            // so both should start at the same place.
            m_previousCameraPosition = overrideCameraPosition ? cameraPosition : Camera.main.transform.position;
            // Stored as ratio minus one because the layer is a child of the moving view: ratio 1
            // gives 0 and keeps it fixed relative to the camera, ratio 0 gives -1 and cancels the
            // camera's motion.
            m_positionMulitplier = new Vector2( SpeedRatio.x - 1.0f, SpeedRatio.y - 1.0f );
            ComputePosition();
        }

        public override bool HasLateRun
        {
            get { return true; }
        }

        public override void LateRun()
        {
            base.LateRun();
            if( AutoCompute )
            {
                ComputePosition();
            }
        }

        #region ComputePosition functions
        /// <summary>
        /// Move the parallax layer according to his camera position and speed.
        /// </summary>
        public void ComputePosition()
        {
            Vector3 position = Transform.position;
            position.x += (m_previousCameraPosition.x - GameCameraTransform.position.x) * m_positionMulitplier.x;
            position.y += (m_previousCameraPosition.y - GameCameraTransform.position.y) * m_positionMulitplier.y;

            UpdatePosition( position );

            // Stored after the move so each call applies only the camera delta since the last
            // call.
            m_previousCameraPosition = GameCameraTransform.position;
        }

        /// <summary>
        /// Update the position.
        /// Override this function to customize the way it update position
        /// </summary>
        /// <param name="position">The position.</param>
        protected virtual void UpdatePosition( Vector3 position )
        {
            Transform.position = position;
        }
        #endregion
    }
}
