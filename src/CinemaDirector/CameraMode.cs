/*
 * Cutscene event that forces a game camera into a mode by filling in and starting a
 * Pankapu.CameraForcedModeAction. A single action object is created in Initialize and reused on
 * every trigger, so its fields are overwritten each time and Initialize must run first.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Camera Mode", CutsceneItemGenre.ActorItem)]
    public class CameraMode : CinemaActorEvent
    {
        public Pankapu.GameCamera.ECameraType Mode;
        public Transform CameraTarget;
        public Vector2 CameraPosition = new Vector2(0f, 0f);

        Pankapu.CameraForcedModeAction m_action;

        public override void Initialize()
        {
            base.Initialize();

            m_action = new Pankapu.CameraForcedModeAction();
        }

        public override void Trigger(GameObject actor)
        {
            Pankapu.GameCamera camera = actor.GetComponent<Pankapu.GameCamera>();

            if (camera)
            {
                m_action.Target = camera;
                m_action.Mode = Mode;
                m_action.CameraTarget = CameraTarget;

                // A target transform takes precedence, with its position read at trigger time; the
                // fixed CameraPosition is used only when no target is set.
                if(CameraTarget)
                {
                    m_action.CameraPosition = CameraTarget.position;
                }
                else
                {
                    m_action.CameraPosition = CameraPosition;
                }

                m_action.Start();
            }
        }
    }
}
