/*
 * PlayMaker state action that branches on whether the Tyracine controller is in the chosen Step.
 * On entry it sends TrueEvent or FalseEvent and finishes at once, unless the matching Wait flag
 * asks it to hold: WaitFalse waits while the step matches and WaitTrue waits while it does not.
 * While waiting it listens to CurrentStepChanged and sends the event for the first change that
 * lands on the side it was not told to wait on. Example: Step Idle, WaitTrue set, current Dizzy; a
 * change to Bump keeps waiting, and a change to Idle sends TrueEvent.
 */
using HutongGames.PlayMaker;
using System;

namespace Pankapu
{
    public class TyracineStepCondition : FsmStateAction
    {
        public TyracineController Tyracine;
        public TyracineController.EStep Step;
        public FsmEvent TrueEvent;
        public bool WaitTrue;
        public FsmEvent FalseEvent;
        public bool WaitFalse;

        /// <summary>
        /// Records that OnEnter subscribed, so OnExit only unsubscribes after a subscription.
        /// </summary>
        private bool m_hasListener;

        public override void OnEnter()
        {
            base.OnEnter();

            if (Tyracine.CurrentStep == Step)
            {
                if (WaitFalse)
                {
                    m_hasListener = true;
                    Tyracine.CurrentStepChanged += OnTyracineCurrentStepChanged;
                }
                else
                {
                    if (TrueEvent != null)
                        Fsm.Event(TrueEvent);

                    Finish();
                }
            }
            else
            {
                if (WaitTrue)
                {
                    m_hasListener = true;
                    Tyracine.CurrentStepChanged += OnTyracineCurrentStepChanged;
                }
                else
                {
                    if (FalseEvent != null)
                        Fsm.Event(FalseEvent);

                    Finish();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            if (m_hasListener)
                Tyracine.CurrentStepChanged -= OnTyracineCurrentStepChanged;
        }

        private void OnTyracineCurrentStepChanged(object sender, EventArgs e)
        {
            if (Tyracine.CurrentStep == Step)
            {
                if (!WaitFalse)
                {
                    if (TrueEvent != null)
                        Fsm.Event(TrueEvent);

                    Finish();
                }
            }
            else
            {
                if (!WaitTrue)
                {
                    if (FalseEvent != null)
                        Fsm.Event(FalseEvent);

                    Finish();
                }
            }
        }
    }
}
