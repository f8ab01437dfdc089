/*
 * Animates the crystal enemy's Spine body and visually removes its crystal spikes. The first
 * BraveryCrystalDestructor hit on this actor clears the attachments of seven spike slots and
 * activates the break effect, and m_hasCrystal stops this from repeating until initializeVars sets
 * it again. When nothing has played yet, the run loop starts at a random point, so several of
 * these enemies do not move in step. A death despawn plays the death animation, and the end of
 * that animation calls EndDespawn.
 */
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
    public class CrystalGelathAnimator : DizzyActorAnimator
    {
        public SkeletonAnimation Body;
        public StuckOnWallActorMovementBehaviour Behaviour;
        public GameObject CrystalBreakFX;

        private bool m_hasCrystal;

        protected override void initializeVars()
        {
            m_hasCrystal = true;
        }

        protected override void Awake()
        {
            // Assigned before base.Awake, so the base setup already works on the body skeleton.
            Skeleton = Body;
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Body = null;
            Behaviour = null;
            CrystalBreakFX = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            // AnimationName is null only before anything has played; with a 2-second run loop, for
            // example, the start time is a random value from 0 to 2.
            var time = Skeleton.AnimationName == null ? UnityEngine.Random.Range(0, Skeleton.state.Data.skeletonData.FindAnimation(RUN).Duration) : 0;
            PlayAnimation(RUN, true, time);
        }

        protected override void despawnStartImpl( DespawnStartEvent e )
        {
            if ( e.DespawnID.Equals( DESPAWN_ID_DEATH ) )
            {
                // Not lowered here; instead, the end of the death animation ends the despawn.
                BlockingAnimationCount++;
                PlayAnimation( DEATH );
            }
        }

        void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            var ev = args.Event as WeaponHitEvent;
            if (ev.Target == Actor && m_hasCrystal && ev.Weapon.BraveryCrystalDestructor)
            {
                m_hasCrystal = false;
                // The slot names must match slots in the body's skeleton data.
                Body.skeleton.FindSlot("frontspike_left").Attachment = null;
                Body.skeleton.FindSlot("frontspike_right").Attachment = null;
                Body.skeleton.FindSlot("lowspike_left").Attachment = null;
                Body.skeleton.FindSlot("lowspike_right").Attachment = null;
                Body.skeleton.FindSlot("upspike_left").Attachment = null;
                Body.skeleton.FindSlot("upspike_mid").Attachment = null;
                Body.skeleton.FindSlot("upspike_right").Attachment = null;
                CrystalBreakFX.SetActive(true);
            }
        }

        protected override void onAnimationEndEventHandler( Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);
            string name = trackEntry.Animation.Name;
            if (name == DEATH)
            {
                Actor.EndDespawn();
            }
        }
    }
}
