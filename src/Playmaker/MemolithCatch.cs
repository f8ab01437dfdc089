/*
 * PlayMaker action that supplies a pooled MemolithCatchAction for its memolith. When Wait is set,
 * it keeps the state open until a MemolithFlashClosed event arrives, instead of finishing as soon
 * as the action is done.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class MemolithCatch : AbstractPlaymakerAction
    {
        public MemolithData Memolith;
        public bool Wait = true;

        public override bool AutoFinishInstantAction
        {
            get
            {
                // With Wait set, auto-finish is turned off, so the flash-closed handler's Finish()
                // is what ends the state.
                return Wait == false;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Wait must not change while the state is active, since OnExit reads it again to
            // decide whether to remove this handler.
            if (Wait)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.MemolithFlashClosed, EventDispatcher.EPriority.Condition, OnMemolithFlashClosedEventHandler);
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            if (Wait)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.MemolithFlashClosed, EventDispatcher.EPriority.Condition, OnMemolithFlashClosedEventHandler);
            }
        }

        public override Pankapu.IAbstractAction CreateAction()
        {
            MemolithCatchAction action = Pankapu.ActionPool<Pankapu.MemolithCatchAction>.GetAction();
            action.Memolith = Memolith;

            return action;
        }

        /// <summary>
        /// Finishes on any MemolithFlashClosed event, without checking which memolith it came from.
        /// </summary>
        private void OnMemolithFlashClosedEventHandler(PankapuEventArgs args)
        {
            Finish();
        }
    }
}
