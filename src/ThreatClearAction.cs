/*
 * Clears enemy threats inside a rectangle by querying colliders on the body-hit and projectile
 * layers. Enemy actors that are already running are collected; they are then either despawned
 * instantly or have their life points set to zero. Enemies that have not run yet are simply
 * deactivated. Projectiles owned by enemies are ended. With Wait set and a non-instant clear, the
 * action stays active on despawn-end events and stops once every collected actor has despawned.
 * Otherwise it stops before StartImpl returns, including when nothing was collected.
 */
using UnityEngine;
using System.Collections.Generic;
using Pankapu;

namespace Pankapu
{
    public class ThreatClearAction : AbstractAction
    {
        #region public properties
        public Rect Area { get; set; }
        public bool ClearActors { get; set; }
        public bool ClearProjectiles { get; set; }
        public bool InstantClear { get; set; }
        public bool Wait { get; set; }
        public override EActionType Type { get { return EActionType.ThreatClear; } }
        public int Layer { get; set; }
        public List<Actor> ActorExceptions { get; set; }
        public override bool IsInstant { get { return false; } }
        #endregion
        #region Private Vars
        private List<Actor> m_actors = new List<Actor>();
        #endregion

        protected override void StartImpl()
        {
            base.StartImpl();
            // One bit per layer index, OR-ed together, so the overlap query returns colliders on
            // either layer.
            int playerMask = 1 << LayerMask.NameToLayer("CharacterBodyHit") | 1 << LayerMask.NameToLayer("Projectile");
            Collider2D[] cols = Physics2D.OverlapAreaAll(this.Area.min, this.Area.max, playerMask);
            foreach (Collider2D col in cols)
            {
                // find preffered actors
                if (this.ClearActors)
                {
                    ActorCollider actorCol = col.GetComponent<ActorCollider>();
                    Actor actor = actorCol ? actorCol.Actor : null;
                    if (actor && actor.ActorType == EActorType.Enemy)
                    {
                        // ActorExceptions is read without a null check, so it must be assigned
                        // whenever ClearActors is true.
                        if (ActorExceptions.Contains(actor))
                            continue;

                        // Actors is already here
                        if (actor.HasSpawned || actor.IsSpawning)
                        {
                            // Has already completed one cycle loop so is running
                            if (actor.enabled)
                            {
                                m_actors.Add(actor);
                            }
                            // Need to remove it as it hasn't had any time to run
                            else
                            {
                                actor.gameObject.SetActive(false);
                            }
                        }
                        // Means it hasn't despawned yet, but has never been spawned
                        else
                        {
                            actor.gameObject.SetActive(false);
                        }
                    }
                }
                // find preffered projectiles
                if (this.ClearProjectiles)
                {
                    WeaponCollider weaponCol = col.GetComponent<WeaponCollider>();
                    if (weaponCol)
                    {
                        AbstractWeapon weapon = weaponCol.Weapon;
                        // Only projectiles whose owner is an enemy are handled. Their attack is
                        // ended in both modes, and InstantClear also deactivates the projectile
                        // object at once.
                        if (weapon.IsProjectile && weapon.Owner.ActorType == EActorType.Enemy)
                        {
                            weapon.EndAttack(false);
                            if (this.InstantClear)
                                weapon.gameObject.SetActive(false);
                        }
                    }

                }
            }// End foreach

            // Destroy them
            if (m_actors.Count > 0)
            {
                if (this.InstantClear)
                {
                    // The instant path despawns every collected actor and stops immediately, so
                    // Wait has no effect here.
                    for (int i = 0; i < m_actors.Count; ++i)
                        m_actors[i].StartInstantDespawn();
                    m_actors.Clear();
                    this.Stop();
                }
                else
                {
                    if(this.Wait)
                        EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, this.OnDespawnEndEventHandler);

                    // One feature-change action is reused for every collected actor, and only
                    // Target changes between Start calls. It sets life points to 0 with the
                    // ThreatClear reason.
                    FeatureChangeAction featureChange = new FeatureChangeAction();
                    featureChange.FeatureType = EFeatureType.LifePoints;
                    featureChange.Operation = EOperationType.Set;
                    featureChange.BaseModifier = 0;
                    featureChange.Reason = EFeatureChangeReason.ThreatClear;
                    for (int i = 0; i < m_actors.Count; ++i)
                    {
                        featureChange.Target = m_actors[i];
                        featureChange.Start();
                    }
                    if(!this.Wait)
                    {
                        m_actors.Clear();
                        this.Stop();
                    }
                }
            }
            else
                this.Stop();
        }

        #region Event Handling
        private void OnDespawnEndEventHandler(PankapuEventArgs args)
        {
            DespawnEndEvent evt = args.Event as DespawnEndEvent;
            // Remove returns false for actors this action did not collect, so their despawns are
            // ignored. When the last collected actor ends, the handler is removed and the action
            // stops.
            if (m_actors.Remove(evt.Target))
            {
                if (m_actors.Count == 0)
                {
                    EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, this.OnDespawnEndEventHandler);
                    this.Stop();
                }
            }
        }
        #endregion
    }
}
