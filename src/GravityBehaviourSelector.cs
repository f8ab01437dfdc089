/*
 * Keeps one of the object's gravity behaviours selected, choosing by behaviour type from the
 * Behaviours array and falling back lazily to DefaultBehaviour whenever nothing is selected.
 * Switching uninitializes the previously selected behaviour; the selector itself makes no call on
 * the newly selected one.
 */
using UnityEngine;

namespace Pankapu
{
    [RequireComponent(typeof(GravityBehaviour))]
    [RequireComponent(typeof(CircleGravityBehaviour))]
    public class GravityBehaviourSelector : MonoBehaviour
    {
        public AbstractGravityBehaviour.EGravityBehaviourType DefaultBehaviour;
        public AbstractGravityBehaviour[] Behaviours;

        private AbstractGravityBehaviour m_selectedBehaviour;

        #region MonoBehaviour
        void OnDestroy()
        {
            this.Behaviours = null;
            this.m_selectedBehaviour = null;
        }

        void OnEnable()
        {
            // Unity's bool conversion treats a destroyed behaviour as missing, so enabling also
            // reselects the default in that case.
            if (!(bool)this.m_selectedBehaviour)
            {
                this.SelectBehaviour(this.DefaultBehaviour);
            }
        }
        #endregion

        public AbstractGravityBehaviour SelectedBehaviour
        {
            get {
                if (!(bool)this.m_selectedBehaviour)
                {
                    this.SelectBehaviour(this.DefaultBehaviour);
                }
                return this.m_selectedBehaviour;
            }
            private set {
                // Reassigning the current behaviour returns here, so it is not uninitialized.
                if (this.m_selectedBehaviour == value)
                {
                    return;
                }
                if ((bool)this.m_selectedBehaviour)
                {
                    this.m_selectedBehaviour.Uninitialize();
                }
                this.m_selectedBehaviour = value;
            }
        }

        public void SelectBehaviour(AbstractGravityBehaviour.EGravityBehaviourType type)
        {
            // Returns early when the selected behaviour already has the requested type; if no
            // entry matches, the selection stays as it was.
            if ((bool)this.m_selectedBehaviour && this.m_selectedBehaviour.BehaviourType == type)
            {
                return;
            }
            // The first entry with a matching type wins.
            for (int i =0; i < this.Behaviours.Length; i++)
            {
                AbstractGravityBehaviour behaviour = this.Behaviours[i];
                if (behaviour.BehaviourType == type)
                {
                    this.SelectedBehaviour = behaviour;
                    break;
                }
            }
        }
    }
}
