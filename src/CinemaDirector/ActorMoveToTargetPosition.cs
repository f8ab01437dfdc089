/*
 * Cutscene action that moves an actor to a target transform's position over the action's Duration
 * with easing. The first Trigger or UpdateTime call for an actor builds and starts a
 * Pankapu.ActorMoveToTargetPositionAction and records it in a per-actor dictionary, so later
 * updates never start a second move. The dictionary is cleared at End and when the cutscene
 * finishes, so a replay creates fresh actions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Actor Move To Target Position", CutsceneItemGenre.ActorItem)]
    public class ActorMoveToTargetPosition : CinemaActorAction
    {
        public Transform TargetPosition;
        public Pankapu.Helper.Math.EEasingType Easing;

        /// <summary>
        /// Moves already started, keyed by actor; the presence of a key is what blocks a second
        /// start.
        /// </summary>
        private Dictionary<GameObject, Pankapu.ActorMoveToTargetPositionAction> m_actions;

        public override void Initialize()
        {
            m_actions = new Dictionary<GameObject, Pankapu.ActorMoveToTargetPositionAction>();
            // Initialize must run before Trigger or UpdateTime, since both read the dictionary
            // created here.
            Cutscene.CutsceneFinished += OnCutsceneFinished;
        }

        public override void Trigger(GameObject Actor)
        {
            CreateActionIfNeeded(Actor, 0f);
        }
        public override void UpdateTime(GameObject Actor, float runningTime, float deltaTime)
        {
            // When the first call for an actor arrives here rather than in Trigger, the running
            // time is handed over as time already elapsed, so the move begins part-way instead of
            // from zero.
            CreateActionIfNeeded(Actor, runningTime);
        }

        public override void End(GameObject Actor)
        {
            m_actions.Clear();
        }

        private void OnCutsceneFinished(object sender, CutsceneEventArgs e)
        {
            m_actions.Clear();
        }

        private void CreateActionIfNeeded(GameObject Actor, float timeElapsed)
        { 
            if(!m_actions.ContainsKey(Actor))
            {
                Pankapu.MovableActor movableActor = Actor.GetComponent<Pankapu.MovableActor>();

                Pankapu.ActorMoveToTargetPositionAction action = new Pankapu.ActorMoveToTargetPositionAction();
                action.Target = movableActor;
                // The destination is read once when the action is created; moving the target
                // transform afterwards has no effect on a started move.
                action.Destination = TargetPosition.position;
                action.TimeEplapsed = timeElapsed;
                action.Duration = Duration;
                action.Easing = Easing;

                action.Start();

                m_actions.Add(Actor, action);
            }
        }
    }
}
