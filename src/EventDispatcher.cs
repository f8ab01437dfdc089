/*
 * Routes game events to handlers registered per EEventType and EPriority. Dispatch finds the
 * type's ListByPriority, which applies queued additions and removals, then calls each priority
 * layer in enum order, stopping early on cancellation or, for a checking event, before the
 * Indicator layer. Handler arrays and event args come from pools, so nested dispatches from inside
 * a handler get their own.
 */
namespace Pankapu
{
    using System.Collections.Generic;

    /// <summary>
    /// Taken from a per-type pool and returned after each dispatch, so handlers must not keep it
    /// past their call; Priority is rewritten before each layer.
    /// </summary>
    public class PankapuEventArgs : System.EventArgs
    {
        public EventDispatcher.EPriority Priority { get; set; }
        public AbstractEvent Event { get; set; }
    }

    /// <summary>
    /// The class central to sending and receiving game events.
    /// </summary>
    public class EventDispatcher
    {
        /// <summary>
        /// Layers run in this declaration order, Modifier first and Condition last; the values
        /// double as array indices, so reordering changes execution order.
        /// </summary>
        public enum EPriority
        {
            Modifier,
            ModifierFactor,
            ModifierSetter,
            Invulnerability,
            Validator,
            Indicator,
            Display,
            Condition,
        }

        /// <summary>
        /// Places one ListByPriority at index (int)value for each EEventType, which requires the
        /// enum values to run from 0 to count minus one.
        /// </summary>
        private EventDispatcher()
        {
            foreach(EEventType type in System.Enum.GetValues(typeof(EEventType)))
            {
                m_listeners[(int)type] = new ListByPriority();
            }
        }

        /// <summary>
        /// Created on first access; later reads return the same instance.
        /// </summary>
        public static EventDispatcher Singleton
        {
            get
            {
                if(s_singleton == null)
                {
                    s_singleton = new EventDispatcher();
                }      
                return s_singleton;
            }
        }

        /// <summary>
        /// Registers a received event to an event type.
        /// </summary>
        /// <param name="type">The event type.</param>
        /// <param name="priority">The event priority execution layer.</param>
        /// <param name="eHandler">The event handler.</param>
        public void addEventHandler(EEventType type, EPriority priority, PankapuEventHandler eHandler)
        {
            // Only queues the handler; it starts receiving events at the next Dispatch of this
            // type, so one added during a dispatch misses it.
            m_listeners[(int)type].addEventHandler(priority, eHandler);
        }

        /// <summary>
        /// Unregisters a received event to an event type.
        /// </summary>
        /// <param name="type">The event type.</param>
        /// <param name="priority">The event priority execution layer.</param>
        /// <param name="eHandler">The event handler.</param>
        public void removeEventHandler(EEventType type, EPriority priority, PankapuEventHandler eHandler)
        {
            // Also queued: a handler removed during a dispatch still runs for the rest of it,
            // later layers included.
            m_listeners[(int)type].removeEventHandler(priority, eHandler);
        }

        /// <summary>
        /// Executes the given event, until the event destroys itself.
        /// </summary>
        /// <param name="e">The event.</param>
        public void Dispatch(AbstractEvent e)
        {
            // Runs synchronously: when Dispatch returns, every handler that will see this event
            // has run.
            m_listeners[(int)e.Type].notify(e);
        }

        /// <summary>
        /// Priorities slots for event handlers.
        /// </summary>
        protected class ListByPriority
        {
            #region Private static variables.   //=================================
			
            /// <summary>
            /// Shared by all lists; an array in use stays out of the queue until its layer ends, so
            /// nested dispatches never write into it.
            /// </summary>
            private static Queue<System.Delegate[]> m_freeDelegateArrays = new Queue<System.Delegate[]>();
            #endregion
            #region Private variables.   //==========================================
			
            private List<System.Delegate>[] m_delegates = new List<System.Delegate>[System.Enum.GetValues(typeof(EPriority)).Length];
            /// <summary>
            /// Pending changes as parallel lists: entry i of the priority list belongs to entry i
            /// of the handler list.
            /// </summary>
            private List<PankapuEventHandler> m_delegatesToAdd = new List<PankapuEventHandler>();
            private List<EPriority> m_prioritiesToAdd = new List<EPriority>();
            private List<PankapuEventHandler> m_delegatesToRemove = new List<PankapuEventHandler>();
            private List<EPriority> m_prioritiesToRemove = new List<EPriority>();
            private Queue<PankapuEventArgs> m_freeEventArgs = new Queue<PankapuEventArgs>();
            #endregion
            #region Private methods.    //=======================================
			
            public ListByPriority()
            {
                for(int i = 0; i < m_delegates.Length; i++)
                {
                    m_delegates[i] = new List<System.Delegate>();
                }
            }

            private PankapuEventArgs GetEventArgs()
            {
                if(m_freeEventArgs.Count > 0)
                {
                    return m_freeEventArgs.Dequeue();
                }
                return new PankapuEventArgs();
            }

            private void FreeEventArgs(PankapuEventArgs args)
            {
                m_freeEventArgs.Enqueue(args);
            }

            private static System.Delegate[] GetDelegateArray()
            {
                if(m_freeDelegateArrays.Count > 0)
                {
                    return m_freeDelegateArrays.Dequeue();
                }
                // A layer with more than 2000 handlers gets a resized array, which returns to the
                // pool at its larger size.
                return new System.Delegate[2000];
            }

            private static void FreeDelegateArray(System.Delegate[] array)
            {
                m_freeDelegateArrays.Enqueue(array);
            }
            #endregion
            #region Public methods.     //============================
			
            public void addEventHandler(EPriority priority, PankapuEventHandler eHandler)
            {
                m_prioritiesToAdd.Add(priority);
                m_delegatesToAdd.Add(eHandler);
            }

            public void removeEventHandler(EPriority priority, PankapuEventHandler eHandler)
            {
                m_prioritiesToRemove.Add(priority);
                m_delegatesToRemove.Add(eHandler);
            }

            public void notify(AbstractEvent e)
            {
                // Additions run before removals, so one add and one remove of the same handler
                // cancel out whatever their queued order; List.Remove drops only the first match,
                // so a handler added twice must be removed twice.
                for(int i = 0; i < m_delegatesToAdd.Count; i++)
                {
                    m_delegates[(int)m_prioritiesToAdd[i]].Add(m_delegatesToAdd[i]);
                }
                m_prioritiesToAdd.Clear();
                m_delegatesToAdd.Clear();

                for(int i = 0; i < m_delegatesToRemove.Count; i++)
                {
                    m_delegates[(int)m_prioritiesToRemove[i]].Remove(m_delegatesToRemove[i]);
                }
                m_prioritiesToRemove.Clear();
                m_delegatesToRemove.Clear();

                PankapuEventArgs args = GetEventArgs();
                args.Event = e;

                // Call the priorities in increasing order.
                for(int i = 0; i < m_delegates.Length; i++)
                {
                    List<System.Delegate> delegates = m_delegates[i];
                    EPriority priority = (EPriority)i;

                    // A checking event stops here, so only Modifier, ModifierFactor,
                    // ModifierSetter, Invulnerability and Validator handlers run.
                    if(e.IsChecking && priority == EPriority.Indicator)
                    {
                        // Event has been set to be checking the target only.
                        FreeEventArgs(args);
                        return;
                    }

                    args.Priority = priority;

                    // Copying into a pooled array with count fixed means a nested dispatch of this
                    // type, which updates the live list, cannot disturb this loop.
                    System.Delegate[] pDelegates = GetDelegateArray();
                    int count = delegates.Count;
                    if(pDelegates.Length < count)
                    {
                        System.Array.Resize(ref pDelegates, count);
                    }
                    delegates.CopyTo(pDelegates);

                    // Sending the event to the handlers.
                    for(int j = 0; j < count; j++)
                    {
                        PankapuEventHandler pDelegate = (PankapuEventHandler)pDelegates[j];
                        pDelegate(args);

                        // Checked after every handler, so a cancel skips the rest of this layer
                        // and all later layers.
                        if(e.IsCancelled)
                        {
                            // The event model has cancelled the event.
                            FreeEventArgs(args);
                            FreeDelegateArray(pDelegates);
                            return;
                        }
                    }

                    FreeDelegateArray(pDelegates);
                }

                FreeEventArgs(args);
            }
            #endregion
        }
        #region Private static variables.   //==================================
		
        /// <summary>
        /// Singleton of the event dispatcher.
        /// </summary>
        private static EventDispatcher s_singleton;
        #endregion
        #region Protected variables.    //=======================================
		
        /// <summary>
        /// All the event listeners.
        /// </summary>
        protected ListByPriority[] m_listeners = new ListByPriority[System.Enum.GetValues(typeof(EEventType)).Length];
        #endregion
    }
}
