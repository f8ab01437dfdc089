/*
 * Drives the Spine animations of a Zoldate actor from dispatcher events and from spawn and despawn
 * steps. An attack start on this actor's weapon raises BlockingAnimationCount and plays the base
 * attack; the matching attack end lowers the count again. A death despawn plays DEATH, and the end
 * of that animation calls EndDespawn. An invoked spawn hides the mesh behind a pooled spawn effect
 * and ends the spawn only when that effect raises DisplayBody.
 */
using UnityEngine;
using Spine.Unity;
using System;
using Spine;

namespace Pankapu
{
    public class ZoldateAnimator : GravityActorAnimator
    {
        #region Properties

        public Zoldate Zoldate { get; protected set; }

        #endregion

        #region Inspector variables

        public SkeletonAnimation Body;
        [Header("SpawnFX")]
        public Transform SpawnFxPosition;
        public Vector3 SpawnFxScale = Vector3.one;

        #endregion

        #region Private variables

        private EnemySpawnFx m_spawnFx;

        #endregion

        #region Protected methods

        protected override void initializeVars()
        {
            base.initializeVars();
        }

        protected override void Awake()
        {
            // Skeleton is set from Body before the base Awake call. Zoldate is Actor cast with as,
            // so it is null if the actor is of another type.
            Skeleton = Body;

            base.Awake();
        
            Zoldate = Actor as Zoldate;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        
            Body = null;
            SpawnFxPosition = null;
            m_spawnFx = null;

            Zoldate = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
        }

		protected override void OnDisable()
        {
			base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string animationName = trackEntry.Animation.Name;

            // Closes the death despawn that despawnStartImpl opened by playing DEATH.
            if(animationName == DEATH)
            {
                Actor.EndDespawn();
            }
            // Runs for every finished animation, not only attacks, so any animation that ends
            // while the weapon is attacking closes the current base attack.
            if(Zoldate.Weapon.IsAttacking)
            {
                Zoldate.Weapon.EndAttackById(GetBaseAttackId());
            }
        }
    


        #region Handlers

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            if(e.Weapon.Owner == Actor)
            {
                switch(args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                    {
                        // Raised here and lowered in OnAttackEndEventHandler; each start needs a
                        // matching end, or the count stays raised.
                        ++BlockingAnimationCount;
                        PlayBaseAttack(e.AttackId, e.Combo);
                    }
                    break;
                }
            }
        }

        private void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;

            if(e.Weapon.Owner == Actor)
            {
                switch(args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                    {
                        --BlockingAnimationCount;
                    }
                    break;
                }
            }
        }

        #endregion

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Only invoked spawns use the effect; for any other spawn id this method adds nothing,
            // and EndSpawn is not called here.
            if(e.SpawnID == SPAWN_ID_INVOKED)
            {
                Skeleton.GetComponent<MeshRenderer>().enabled = false;

                m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
                // The handler unsubscribes itself on its first call, so each effect ends the spawn
                // once.
                m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
                
                m_spawnFx.gameObject.SetActive(true);
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, EventArgs e)
        {
            m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
            m_spawnFx = null;

            // Shows the mesh again that startSpawnImpl hid, then ends the spawn.
            Skeleton.GetComponent<MeshRenderer>().enabled = true;

            Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            switch(e.DespawnID)
            {
                // Any other despawn id plays nothing here.
                case DESPAWN_ID_DEATH:
                {
                    ++BlockingAnimationCount;
                    PlayAnimation(DEATH);
                }
                break;
            }
        }

        #endregion
    }
}
