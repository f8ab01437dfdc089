/*
 * Trigger zone that keeps a list of the grounded elements inside it and, while the component is
 * enabled, one pooled GravitySwitchZoneAction per element, started with this zone as source.
 * Disabling stops and forgets every action but keeps the list, so re-enabling restarts actions for
 * the elements still inside.
 */
using UnityEngine;
using System.Collections.Generic;
using Pankapu.Helper;

namespace Pankapu
{
    public class GravitySwitchZone : GameElement
    {
        public bool ChangeGravityDirection = true;
        public bool ChangeCircleCollider;
        public Vector2 GravityDirection = Vector2.up;
        public CircleCollider2D CircleCollider;
        public Transform CircleColliderTransform;
        public bool InsideCircle;

        /// <summary>
        /// Holds entries only for elements whose action is running; while the zone is disabled
        /// m_elementsInside can list elements that have no entry here.
        /// </summary>
        private Dictionary<IGroundedGameElement, AbstractAction> m_actions = new Dictionary<IGroundedGameElement, AbstractAction>();
        private List<IGroundedGameElement> m_elementsInside = new List<IGroundedGameElement>();

        #region MonoBehaviour
        protected override void OnEnable()
        {
            base.OnEnable();
            for (int i = 0; i < this.m_elementsInside.Count; i++)
            {
                this.createAction(this.m_elementsInside[i]);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            this.clearAllActions();
        }

        void OnTriggerEnter2D(Collider2D collider)
        {
            IGroundedGameElement element;
            if (ColliderUtils.TryGetPositionCollider(collider, out element))
            {
                this.m_elementsInside.Add(element);
                // An element entering while the zone is disabled is only recorded; OnEnable starts
                // its action later.
                if (this.enabled)
                {
                    this.createAction(element);
                }
            }
        }

        void OnTriggerExit2D(Collider2D collider)
        {
            IGroundedGameElement element;
            if (ColliderUtils.TryGetPositionCollider(collider, out element))
            {
                this.m_elementsInside.Remove(element);
                AbstractAction action;
                // An element can leave without an action, for instance while the zone is disabled,
                // so the lookup guards the stop.
                if (this.m_actions.TryGetValue(element, out action))
                {
                    action.Stop();
                    this.m_actions.Remove(element);
                }
            }
        }
        #endregion

        private void createAction(IGroundedGameElement element)
        {
            var action = ActionPool<GravitySwitchZoneAction>.GetAction();
            action.Source = this;
            action.Target = element;
            action.Start();
            // The element must not already have an action, as Dictionary.Add throws on a duplicate
            // key.
            this.m_actions.Add(element, action);
        }

        private void clearAllActions()
        {
            foreach (var action in this.m_actions)
            {
                action.Value.Stop();
            }
            this.m_actions.Clear();
        }
    }
}
