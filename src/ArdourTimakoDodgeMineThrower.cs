/*
 * Drops a dodge mine whenever its owner starts a dodge. The DodgeStart handler records the dodge
 * direction and calls Use. InitializeProjectile then gives that direction, the current facing and
 * the owner's selected gravity behaviour to the mine, placed at the weapon position. The handler
 * is added in OnEnable and removed in OnDisable.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourTimakoDodgeMineThrower : ThrowingWeapon
    {
        #region Fields
        public GravityBehaviourSelector OwnerGravityBehaviourSelector;

        /// <summary>
        /// Direction of the most recent dodge, written just before Use so InitializeProjectile
        /// reads the current value.
        /// </summary>
        public bool m_dodgeFoward;
        #endregion

        #region MonoBehaviourMessages
        protected override void OnDestroy()
        {
            base.OnDestroy();

            OwnerGravityBehaviourSelector = null;
        }
        #endregion

        #region AbstractElementMessages
        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, onDodgeStartEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, onDodgeStartEventHandler);
        }
        #endregion

        #region ThrowingWeaponMessages
        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            ArdourTimakoDodgeMine mineInstance = projectile as ArdourTimakoDodgeMine;

            mineInstance.CopyBehaviour(OwnerGravityBehaviourSelector.SelectedBehaviour);

            mineInstance.Position = Position;

            mineInstance.Forward = m_dodgeFoward;
            mineInstance.LookingToTheRight = LookingToTheRight;
        }
        #endregion

        #region Other Callbacks
        private void onDodgeStartEventHandler(PankapuEventArgs args)
        {
            DodgeStartEvent evt = args.Event as DodgeStartEvent;

            // Dodges by other actors are ignored.
            if (evt.Actor == Owner)
            {
                m_dodgeFoward = evt.GoForward;

                Use();
            }
        }
        #endregion
    }
}
