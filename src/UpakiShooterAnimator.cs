/*
 * Animates the flying shooter using Body as its skeleton. When its own weapon raises an
 * AttackStart event, it plays the base attack; otherwise it always plays RUN. An invoked spawn
 * hides the body until the spawn fx raises DisplayBody. A death despawn blocks animation and plays
 * DEATH, and the end of that clip ends the despawn. Whenever any clip ends while the weapon is
 * attacking, the attack is ended by its base attack id.
 */
using System;
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Pankapu
{
    public class UpakiShooterAnimator : DizzyActorAnimator
    {
        #region Attributes

        #region Protected

        private EnemySpawnFx m_spawnFx;

        #endregion

        #region Public

        #region Skeletons and Animations

        public SkeletonAnimation Body;

        #endregion

        #region Controllers

        public AnimatorController EnemySpawn;

        #endregion

        #region Fx

        [Header("SpawnFX")]
        public Transform SpawnFxPosition;

        public Vector3 SpawnFxScale = Vector3.one;
        
        #endregion

        #endregion

        public UpakiShooterAnimator()
        {
        }
        
        #endregion

        #region Properties

        /// Public
        
        public UpakiShooter UpakiShooter
        {
            get;
            protected set;
        }

        #endregion
        
        protected override void initializeVars()
        {
        }
        
        protected override void Awake()
        {
            base.Awake();

            // Skeletons
            Skeleton = Body;

            // Actor
            UpakiShooter = Actor as UpakiShooter;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Attributes
            Body = null;

            EnemySpawn = null;

            SpawnFxPosition = null;
            m_spawnFx = null;

            UpakiShooter = null;
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();
            
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
        }

        #region General Methods

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent _attackEvent = args.Event as AttackStartEvent;

            // Both the owner and the specific weapon must match, so attacks from other actors or
            // other weapons are ignored.
            if (_attackEvent.Weapon.Owner == Actor && _attackEvent.Weapon == UpakiShooter.Weapon)
            {
                PlayBaseAttack(_attackEvent.AttackId, _attackEvent.Combo);
            }
        }
        
        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                // Hide body
                Skeleton.GetComponent<MeshRenderer>().enabled = false;

                // Display spawn fx
                m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
                // Subscribed before the fx object is activated, so a DisplayBody raised on
                // activation still arrives.
                m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
                m_spawnFx.gameObject.SetActive(true);
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, EventArgs e)
        {
            // Unsubscribes and clears the reference, so each spawn fx ends the spawn only once.
            m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
            m_spawnFx = null;

            // Show body
            Skeleton.GetComponent<MeshRenderer>().enabled = true;

            // End of spawn
            Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                // The raised block is never lowered here; DEATH's end only ends the despawn.
                ++BlockingAnimationCount;
                PlayAnimation(DEATH);
            }
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            // Plays RUN whatever the state, since a flyer has no idle or jump clips here.
            PlayAnimation(RUN);
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string trackEntryAnimationName = trackEntry.Animation.Name;
            // Death
            if (trackEntryAnimationName == DEATH)
            {
                Actor.EndDespawn();
            }

            // Check is attacking
            if (UpakiShooter.Weapon.IsAttacking)
            {
                // Any clip ending while the weapon attacks ends the attack, so an attack lasts as
                // long as the clip that finishes next.
                UpakiShooter.Weapon.EndAttackById(GetBaseAttackId(false));
            }
        }

        #endregion
    }
}
