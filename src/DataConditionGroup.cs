/*
 * Combines conditions with a logical AND and tells its Owner when all of them hold. AddListeners
 * wires each condition to this group before any condition checks. After that, every IsFulfilled
 * change reaches Check, which reports to the owner each time the group is fulfilled.
 */
using System;

namespace Pankapu
{
    [Serializable]
    public class DataConditionGroup : IDataConditionOwner
    {
        public DataCondition[] Conditions;

        public IDataConditionGroupOwner Owner { get; set; }

        public bool IsFulfilled
        {
            get
            {
                // An empty group counts as unfulfilled, so it never reports to the owner.
                if (Conditions.Length == 0)
                    return false;

                for (int i = 0; i < Conditions.Length; ++i)
                {
                    if (!Conditions[i].IsFulfilled)
                        return false;
                }
                return true;
            }
        }

        public void Check()
        {
            if (IsFulfilled)
            {
                Owner.DataConditionGroupFulfilled(this);
            }
        }

        public void AddListeners()
        {
            if (Conditions == null)
                return;

            for (int i = 0; i < Conditions.Length; ++i)
            {
                var condition = Conditions[i];
                condition.Parent = this;
                condition.AddListeners();
            }

            // Checks run in a second pass, after all conditions are parented and subscribed,
            // because each check calls back into this group and reads every condition's state.
            for (int i = 0; i < Conditions.Length; ++i)
            {
                var condition = Conditions[i];
                condition.Check();
            }
        }

        public void RemoveListeners()
        {
            if (Conditions == null)
                return;

            for (int i = 0; i < Conditions.Length; ++i)
            {
                Conditions[i].RemoveListeners();
            }
        }
    }
}
