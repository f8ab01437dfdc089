/*
 * Holds the actors involved in a hit plus per-execution outcome flags; the constructor allocates
 * both lists so neither starts null, and InitializeExecutionVars resets only the outcome fields,
 * leaving Actors as the sender set it.
 */
namespace Pankapu
{
    using System.Collections.Generic;

    public class ActorHitEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ActorHitEvent()
            : base(EEventType.ActorHit)
        {
            Actors = new CustomList<Actor>();
            BlockingActors = new List<Actor>();
        }
        #endregion
        #region Methods : public    //===================================

        /// <summary>
        /// Returns the first entry of Actors that differs from relative, or null if none does: with
        /// Actors [A, B], relative A gives B, relative C gives A, and an empty list gives null.
        /// </summary>
        public Actor FindOtherActor(Actor relative)
        {
            Actor res = null;
            for(int i = 0; i < Actors.Count; i++)
            {
                Actor actor = Actors[i];
                if(actor != relative)
                {
                    res = actor;
                    break;
                }
            }

            return res;
        }

        public override void InitializeExecutionVars()
        {
            base.InitializeExecutionVars();
            IsBlocked  = false;
            PushBack   = false;
            BlockingActors.Clear();
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public CustomList<Actor> Actors { get; set; }
        public bool IsBlocked { get; set; }
        /// <summary>
        /// The private setter keeps the list built in the constructor, which
        /// InitializeExecutionVars empties in place rather than replacing.
        /// </summary>
        public List<Actor> BlockingActors { get; private set; }
        public bool PushBack { get; set; }
        #endregion
    }
}
