/*
 * Non-instant action that brackets a game element's movement. Start adds a MovementStartEvent and
 * stop adds a MovementEndEvent; both name the target, are created once per instance and are
 * reused.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class MovementAction : AbstractAction
    {
        MovementStartEvent m_startEvent = new MovementStartEvent();
        MovementEndEvent m_endEvent = new MovementEndEvent();

        public MovementAction(GameElement target)
        {
            Target = target;
        }

        public override EActionType Type { get { return EActionType.Movement; } }
        public override bool IsInstant { get { return false; } }

        #region Attributes
        /// <summary>
        /// The private setter means the target fixed at construction is the one both events carry.
        /// </summary>
        public GameElement Target { get; private set; }
        #endregion

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            m_startEvent.Target = Target;
            StartEvents.Add(m_startEvent);
        }
        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();
            m_endEvent.Target = Target;
            StopEvents.Add(m_endEvent);
        }
    }
}
