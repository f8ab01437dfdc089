/*
 * Instant action that emits one grapple-attempt event naming a weapon and the candidate movable
 * actors.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
    public class WeaponGrappleTryAction : AbstractAction
    {
        public override EActionType Type { get { return EActionType.WeaponGrappleTry; } }
        public override bool IsInstant
        {
            get { return true; }
        }
        public AbstractWeapon Weapon { get; set; }
        public List<MovableActor> Targets { get; set; }

        /// <summary>
        /// This overload copies the given targets into a new list. The list overload keeps the
        /// caller's list itself, so later changes to that list show up in the event.
        /// </summary>
        public WeaponGrappleTryAction(params MovableActor[] targets)
        {
            Targets = new List<MovableActor>(targets);
        }

        public WeaponGrappleTryAction(List<MovableActor> targets)
        {
            Targets = targets;
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            WeaponGrappleTryEvent evt = new WeaponGrappleTryEvent();
            evt.Weapon = Weapon;
            evt.Targets = Targets;
            StartEvents.Add(evt);
        }
    }
}
