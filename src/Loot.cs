/*
 * Base for every pickup: while enabled it keeps its trigger collider on and listens for Loot
 * events at Condition priority. When the main character's position collider enters the trigger it
 * starts a LootAction with that character as looter. Loot events reach every registered loot, and
 * only the loot named in the event runs its subclass Looted and then turns its collider off.
 */
using UnityEngine;
using System;
using Pankapu.Helper;

namespace Pankapu
{
    /// <summary>
    /// Treasures items like the Key Objects, the Animyth's Soul Lockers...
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public abstract class Loot : GameElement
    {
        public Collider2D Collider;

        public abstract ELootType LootType { get; }

        protected Loot()
            : base()
        {

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Collider = null;
        }

        #region MonoBehaviour

        protected override void OnEnable()
        {
            base.OnEnable();
            // Re-enabling the collider here makes a reactivated loot collectable again after the
            // disable done when it was looted.
            this.Collider.enabled = true;
            EventDispatcher.Singleton.addEventHandler(EEventType.Loot, EventDispatcher.EPriority.Condition, this.OnLootEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.Loot, EventDispatcher.EPriority.Condition, this.OnLootEventHandler);
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (!this.triggerEnterEnabled)
            {
                return;
            }
            Actor actor;
            // Only the main character can loot; other actors entering the trigger are ignored.
            if (ColliderUtils.TryGetPositionCollider(collider, out actor) && actor.Equals(GameManager.Singleton.MainCharacter))
            {
                var action = new LootAction(this);
                action.Looter = actor;
                action.Start();
            }
        }
        #endregion

        protected abstract void Looted(LootEvent e);

        private void OnLootEventHandler(PankapuEventArgs args)
        {
            LootEvent lootEvent = args.Event as LootEvent;
            if (lootEvent.Loot != this)
            {
                // Only the loot involved along with the interested object is handled
                return;
            }
            switch (args.Priority)
            {
                case EventDispatcher.EPriority.Condition:
                    this.Looted(lootEvent);
                    // The collider goes off after Looted, so subclasses that already disabled it
                    // end in the same state and the loot cannot trigger again while it stays
                    // active.
                    this.Collider.enabled = false;
                    break;
            }
        }
    }
}
