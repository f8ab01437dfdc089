/*
 * Actor-lock action that holds a movable actor in a weapon's grapple. Start and stop emit grapple
 * start and end events carrying the weapon, target and source action. While running, it stops
 * early when the target begins despawning, and it cancels hits on the target that come from other
 * weapons. Both handlers are registered in StartImpl and removed in StopImpl, tying their lifetime
 * to the action's run.
 */
using UnityEngine;

namespace Pankapu
{
    public class WeaponGrappleActorAction : ActorLockAction<MovableActor>
    {
        #region public properties
        public override EActionType Type { get { return EActionType.WeaponGrappleActor; } }
        public AbstractWeapon Weapon { get; set; }
        public bool ClearGround { get; set; }
        public AbstractAction SourceAction { get; set; }
        #endregion
        #region Public Methods
        public override void InitializeVars()
        {
            base.InitializeVars();
            this.Weapon = null;
            this.SourceAction = null;
            // ClearGround defaults to true and is passed only in the start event, not the end
            // event.
            this.ClearGround = true;
        }
        #endregion

        #region Protected Methods
        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            WeaponGrappleActorStartEvent evt = new WeaponGrappleActorStartEvent();
            evt.Weapon = Weapon;
            evt.Target = Target;
            evt.ClearGround = this.ClearGround;
            evt.SourceAction = this.SourceAction;
            this.StartEvents.Add(evt);
        }

        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();
            WeaponGrappleActorEndEvent evt = new WeaponGrappleActorEndEvent();
            evt.Weapon = Weapon;
            evt.Target = Target;
            evt.SourceAction = this.SourceAction;
            this.StopEvents.Add(evt);
        }

        protected override void StartImpl()
        {
            base.StartImpl();
            // Should listen if the Actor has been despawned, in whiche case the grapple should end.
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, this.onDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Validator, this.OnWeaponHitEventHandler);
        }

        protected override void StopImpl()
        {
            base.StopImpl();
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, this.onDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Validator, this.OnWeaponHitEventHandler);
        }
        #endregion

        private void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent evt = args.Event as DespawnStartEvent;
            // Compares by reference with the locked target, so despawns of other actors are
            // ignored.
            if (evt.Target == this.Target)
                this.Stop();
        }

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent evt = args.Event as WeaponHitEvent;
            // A hit is cancelled only when a grappling weapon is set, the hit comes from a
            // different weapon, and it targets the grappled actor. For example, another weapon
            // striking the held actor is cancelled, while the grappling weapon's own hits pass
            // through.
            if(Weapon && (evt.Weapon != Weapon && Target == evt.Target) )
                evt.IsCancelled = true;
        }
    }
}
