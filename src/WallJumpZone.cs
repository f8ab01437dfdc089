/*
 * Registers actors with this wall-jump zone while their position collider is inside its trigger,
 * and removes them on exit or when the zone is disabled. m_actors records which actors were
 * registered so OnDisable can undo each one.
 */
using System.Collections.Generic;
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
    public class WallJumpZone : GameElement
    {
        public enum EWallDirection
        {
            Left,
            Right,
        }

        public EWallDirection WallDirection;
        public float SnapOffset;


        public bool AllowGravitySwitch = true;

        [Header("Snap")]
        public bool SnapEnabled = true;
        public float SnapValue = 1;

        private List<MovableActor> m_actors = new List<MovableActor>();


        #region Unity API

        protected override void OnDisable()
        {
            base.OnDisable();

            for (int i = 0; i < m_actors.Count; i++)
            {
                m_actors[i].RemoveWallJumpZone(this);
            }

            m_actors.Clear();
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (!this.triggerEnterEnabled)
            {
                return;
            }
            MovableActor actor;
            if (collider.TryGetPositionCollider(out actor))
            {
                // With AllowGravitySwitch off, only actors whose gravity points straight down are
                // registered.
                if (this.AllowGravitySwitch || actor.GravityDirection == Vector2.down)
                {
                    m_actors.Add(actor);
                    actor.AddWallJumpZone(this);
                }
            }
        }

        private void OnTriggerExit2D(Collider2D collider)
        {
            if (!this.triggerExitEnabled)
            {
                return;
            }
            MovableActor actor;
            if (collider.TryGetPositionCollider(out actor))
            {
                // Removal runs on every exit, including for actors that were never registered.
                m_actors.Remove(actor);
                actor.RemoveWallJumpZone(this);
            }
        }

        #endregion Unity API



    }
}
