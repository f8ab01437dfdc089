/*
 * Drives the Shym's skeleton animations from game events. Spawning from the ground, despawning to
 * it, dying and attacking each play a clip and raise BlockingAnimationCount. When a clip ends, it
 * reports spawn or despawn completion to the actor and closes any running attack. Every late
 * update also turns the ROTATE bone to aim along the weapon's target direction, and an explosion
 * event shows the death effect.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
    public class ShymAnimator : DizzyActorAnimator
    {
        public const string SPAWN_FROM_GROUND_ID = "FromGround";
        public const string DESPAWN_TO_GROUND_ID = "ToGround";

        private const string SPAWN_ANIMATION = "OK_spawn";
        private const string DESPAWN_ANIMATION = "OK_despawn";
        public const string EXPLOSION_FX_EVENT = "explosion";
        
        private const string BONE_NAME_ROTATE = "ROTATE";

        [Header("FXs")]
        public SkeletonAnimationController DeathFX;

        private Shym m_actor;
        
        protected override void initializeVars()
        {
        }
        
        protected override void Awake()
        {
            base.Awake();
            
            // Only the first skeleton is driven; m_actor caches the typed actor for the weapon and
            // state lookups below.
            this.Skeleton = this.Skeletons[0];
            m_actor = (Shym)this.Actor;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.DeathFX = null;
            m_actor = null;
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            this.PlayAnimation(this.IdleAnimation,false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // event handler
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart,EventDispatcher.EPriority.Display,onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd,EventDispatcher.EPriority.Display,onAttackEndEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            
            // event handler
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart,EventDispatcher.EPriority.Display,onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd,EventDispatcher.EPriority.Display,onAttackEndEventHandler);
        }

        public override void  LateRun(){
            base.LateRun();
            
            // The bone also tracks during spawning, so the Shym faces the target as it rises.
            if(m_actor.IsInGame || m_actor.IsSpawning)
            {
                Vector3 direction = m_actor.Weapon.TargetDirection;
                // Negative world scale mirrors the skeleton, so the matching direction component
                // is flipped to aim in the skeleton's own frame, and the object's z rotation is
                // then subtracted. Example: direction (-1,1) with x scale -1 becomes (1,1), giving
                // 45 degrees at zero rotation.
                if(this.CachedTransform.lossyScale.y < 0)
                    direction.y *= -1;
                if(this.CachedTransform.lossyScale.x < 0)
                    direction.x *= -1;
                this.Skeleton.skeleton.FindBone(BONE_NAME_ROTATE).Rotation = Mathf.Atan2(direction.y,direction.x) * Mathf.Rad2Deg - this.CachedTransform.eulerAngles.z;
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = (AttackStartEvent)args.Event;
            // Only attacks by this Shym's own weapon raise the blocking count and play the attack
            // clip.
            if(e.Weapon == m_actor.Weapon)
            {
                this.BlockingAnimationCount++;
                this.PlayBaseAttack(e.AttackId,e.Combo);
            }
        }
        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = (AttackEndEvent)args.Event;
            // Lowers the count raised in the attack-start handler, again only for this Shym's own
            // weapon.
            if(e.Weapon.Owner == this.Actor && e.Weapon == m_actor.Weapon)
            {
                this.BlockingAnimationCount--;
            }
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);
            
            // Other spawn IDs play no clip and leave the count untouched.
            if(e.SpawnID == SPAWN_FROM_GROUND_ID)
            {
                this.BlockingAnimationCount++;
                this.PlayAnimation(SPAWN_ANIMATION,false);
            }
        }
        protected override void endSpawnImpl(SpawnEndEvent e)
        {
            base.endSpawnImpl(e);

            if(e.SpawnID == SPAWN_FROM_GROUND_ID)
                this.BlockingAnimationCount--;
        }
        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            // Death and ground despawn each raise the count and play their own clip; any other
            // despawn ID plays nothing here.
            if(e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                this.BlockingAnimationCount++;
                this.PlayAnimation(DEATH,false);
            }
            else if(e.DespawnID.Equals(DESPAWN_TO_GROUND_ID))
            {
                this.BlockingAnimationCount++;
                this.PlayAnimation(DESPAWN_ANIMATION,false);
            }
        }

        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if (e.Data.Name == EXPLOSION_FX_EVENT)
            {
                this.DeathFX.gameObject.SetActive(true);
            }
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string animationName = trackEntry.Animation.Name; 
            // Completes the actor's despawn or spawn once the matching clip finishes.
            if(animationName == DEATH || animationName == DESPAWN_ANIMATION)
                this.Actor.EndDespawn();
            else if(animationName == SPAWN_ANIMATION)
                this.Actor.EndSpawn();

            // Any clip that finishes while the weapon is still attacking ends the attack by its
            // base attack ID.
            if(m_actor.Weapon.IsAttacking)
                m_actor.Weapon.EndAttackById(this.GetBaseAttackId(false));
        }
    }
}
