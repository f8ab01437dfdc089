/*
 * Instant action announcing that a key object was caught. The object is fixed at construction and
 * copied into a new KeyObjectCatchEvent on each start.
 */
using UnityEngine;

namespace Pankapu
{
    public class KeyObjectCatchAction : AbstractAction
    {
        public KeyObjectCatchAction(KeyObjectData keyObject)
        {
            KeyObject = keyObject;
        }

        public override EActionType Type { get { return EActionType.KeyObjectCatch; } }

        public override bool IsInstant { get { return true; } }

        #region Attributes
        /// <summary>
        /// The private setter leaves the constructor as the only place the key object is set.
        /// </summary>
        public KeyObjectData KeyObject { get; private set; }
        #endregion

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            KeyObjectCatchEvent eventStart = new KeyObjectCatchEvent();
            eventStart.KeyObject = KeyObject;
            StartEvents.Add(eventStart);
        }
    }
}
