/*
 * Instant action that sets which way a game element faces. On each start it copies the target and
 * the LookingToTheRight flag into a new OrientationEvent.
 */
using UnityEngine;

namespace Pankapu
{
    public class OrientationAction : AbstractAction
    {
        public OrientationAction(GameElement target)
        {
            Target = target;
        }

        public override EActionType Type { get { return EActionType.Orientation; } }

        public override bool IsInstant { get { return true; } }

        public GameElement Target { get; set; }
        /// <summary>
        /// Defaults to false unless set before starting.
        /// </summary>
        public bool LookingToTheRight { get; set; }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            OrientationEvent eventStart = new OrientationEvent();
            eventStart.Target = Target;
            eventStart.LookingToTheRight = LookingToTheRight;
            StartEvents.Add(eventStart);
        }
    }
}
