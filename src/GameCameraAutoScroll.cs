using UnityEngine;
using System;
using Math = Pankapu.Helper.Math;

namespace Pankapu
{
    /// <summary>
    /// Scrolls the camera along Direction once the main character's spawn ends, ramping up to Speed
    /// over TweenDuration, and drags the living character by the same amount.
    /// </summary>
    public class GameCameraAutoScroll : GameElement 
    {
        public GameCamera Camera;
        /// <summary>
        /// Direction in world space in which the camera will move.
        /// </summary>
        public Vector3 Direction = Vector3.right;
        /// <summary>
        /// Constant speed in world space at which the camera will move.
        /// </summary>
        public float Speed = 8.0f;
        /// <summary>
        /// Time at which the camera will use to to move from no speed to his constant speed.
        /// </summary>
        public float TweenDuration = 1.0f;
        /// <summary>
        /// Type of easing to apply to the camera speed during the tween.
        /// </summary>
        public Math.EEasingType TweenEasing = Math.EEasingType.CubicIn;
        /// <summary>
        /// True if the object has a spawn listener.
        /// </summary>
        private bool m_hasSpawnListener;

        private bool m_movementEnabled;
        /// <summary>
        /// Timer to know what is the current speed.
        /// </summary>
        private float m_movementTimer;

        private Vector3 m_previousOffsetRest = Vector3.zero;

        protected override void Start()
        {
            base.Start();

            Checkpoint check = null;
            Checkpoint checkDefaultSpawn = null;

            Checkpoint[] checkpoints = FindObjectsOfType<Checkpoint>();
            for( int i = 0; i < checkpoints.Length; ++i )
            {
                if( checkpoints[i].Index == InSceneSingleton<GameManager>.Singleton.EntryPoint )
                {
                    check = checkpoints[i];
                }
                if( checkpoints[i].Default )
                {
                    checkDefaultSpawn = checkpoints[i];
                }
            }
            if( check == null )
            {
                check = checkDefaultSpawn;
            }

            // Falls back to the Default checkpoint when none matches the entry point; if neither
            // exists, check stays null and this line throws.
            Camera.Target.position = check.Position;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // A counter rather than a flag, so each enable must be paired with the decrement in
            // OnDisable.
            ++Camera.InstantPositionUpdate;
            m_hasSpawnListener = true;
            EventDispatcher.Singleton.addEventHandler( EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler );
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            --Camera.InstantPositionUpdate;
            removeSpawnListener();
        }

        public override void Run()
        {
            base.Run();
            if( m_movementEnabled )
            {
                m_movementTimer += Time.deltaTime;
                // Eased speed grows from 0 to Speed over TweenDuration; the trailing true is taken
                // to clamp, so past the duration the speed stays at Speed.
                float speed = Math.Ease( TweenEasing, m_movementTimer, 0.0f, Speed, TweenDuration, true );
                Vector3 offset = speed * Direction * Time.deltaTime;

                // Carries the movement that the camera did not absorb last frame into this frame's
                // expected offset.
                offset += m_previousOffsetRest;

                Vector3 previousCameraPosition = Camera.Position;
                Camera.Position += speed * Direction * Time.deltaTime;
                Camera.Target.position = Camera.Position;

                // Measures the camera's actual displacement, which may differ from the requested
                // one if the Position setter adjusts it.
                Vector3 diffOffset = Camera.Position - previousCameraPosition;
                // Whatever was requested but not applied is kept as the rest for the next frame.
                m_previousOffsetRest = offset - diffOffset;

                // Only a living character is carried along; a dead one is left behind by the
                // camera.
                if( InSceneSingleton<GameManager>.Singleton.MainCharacter.CurrentLifePoints > 0 )
                {
                    InSceneSingleton<GameManager>.Singleton.MainCharacter.Position += diffOffset;
                }
            }
        }

        /// <summary>
        /// Remove spawn listener.
        /// </summary>
        private void removeSpawnListener()
        {
            if( m_hasSpawnListener )
            {
                EventDispatcher.Singleton.removeEventHandler( EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler );
                m_hasSpawnListener = false;
            }
        }

        /// <summary>
        /// Called when the spawn end.
        /// </summary>
        private void onSpawnEndEventHandler( PankapuEventArgs args )
        {
            SpawnEndEvent spawnEvent = args.Event as SpawnEndEvent;
            // Other spawns are ignored; movement starts only on the main character's spawn end,
            // and the listener is dropped so it fires once.
            if( spawnEvent.Target.Equals( InSceneSingleton<GameManager>.Singleton.MainCharacter ) )
            {
                removeSpawnListener();
                m_movementEnabled = true;
            }
        }
    }
}
