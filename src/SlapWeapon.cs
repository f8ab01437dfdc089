/*
 * Grapple weapon for the Slap enemy. On activation it grapples actors, and if it caught none it
 * deactivates on each Run until the next activation. Grappled actors are pinned every physics
 * pre-run to the "paume" slot's bone and launched when the animation fires a "throw" event. A
 * blocked grapple ends the attack and starts a dizziness action on the owner with this weapon as
 * source, which SlapAnimator and SlapSoundManager match. HasHit and HasBeenBlocked tell the
 * animator when to play the miss.
 */
using UnityEngine;

namespace Pankapu {
    public class SlapWeapon : GrappleWeapon {
        /// <summary>
        /// Set when an activation grapples no one; Run then calls Desactivate every frame until the
        /// next activation clears it.
        /// </summary>
        private bool m_desactivate;

        /// <summary>
        /// Seconds SlapAnimator holds the grapple before it plays the throw.
        /// </summary>
        public float CatchDuration = 1f;

        public bool HasHit {
            get;
            private set;
        }

        public bool HasBeenBlocked {
            get;
            private set;
        }

        private DizzinessAction m_dizzinessSlapAction;

        protected override void OnDestroy() {
            base.OnDestroy();
            m_dizzinessSlapAction = null;
        }

        protected override void OnEnable() {
            base.OnEnable();

            // A new action is built on each enable, targeting the owner with this weapon as Source
            // so that listeners can tell this stun from others.
            m_dizzinessSlapAction = new DizzinessAction();
            m_dizzinessSlapAction.Target = Owner;
            m_dizzinessSlapAction.Source = this;
            m_dizzinessSlapAction.Reason = EDizzinessReason.Undefined;
            m_dizzinessSlapAction.DisableActorHit = false;

            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, OnWeaponGrappleTryEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Condition, OnWeaponActivationEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        protected override void OnDisable() {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, OnWeaponGrappleTryEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Condition, OnWeaponActivationEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        /// <summary>
        /// Returning true opts this weapon into PhysicPreRun.
        /// </summary>
        public override bool HasPhysicPreRun {
            get { return true; }
        }

        public override void PhysicPreRun() {
            base.PhysicPreRun();

            // The bone's world coordinates are in skeleton space, so they go through the weapon
            // transform; each actor keeps its own z.
            for(int i = 0; i < GrappledActors.Count; i++) {
                Spine.Slot grappleBone = Skeleton.skeleton.FindSlot("paume");
                Vector3 worldBonePosition = m_transform.TransformPoint(new Vector3(grappleBone.Bone.worldX, grappleBone.Bone.worldY, 0f));
                GrappledActors[i].Position = new Vector3(worldBonePosition.x, worldBonePosition.y, GrappledActors[i].Position.z);
            }
        }

        public override void Run() {
            base.Run();

            if(m_desactivate == true) {
                Desactivate();
            }
        }

        private void OnDespawnStartEventHandler(PankapuEventArgs args) {
            DespawnStartEvent e = args.Event as DespawnStartEvent;
            // Stops the stun action when the owner starts despawning.
            if(e.Target == Owner) {
                EndDizziness();
            }
        }

        private void OnWeaponActivationEventHandler(PankapuEventArgs args) {
            WeaponActivationEvent e = args.Event as WeaponActivationEvent;
            if(e.Weapon == this) {
                // Flags reset on each activation before grappling.
                m_desactivate = false;
                HasHit = false;
                HasBeenBlocked = false;
                GrappleActors();

                // Example: no actor within reach leaves the count at 0, so the flag is set, Run
                // deactivates, and SlapAnimator plays the miss because neither flag is set.
                if(GrappledActors.Count == 0) {
                    m_desactivate = true;
                }
            }
        }

        private void OnWeaponGrappleTryEventHandler(PankapuEventArgs args) {
            WeaponGrappleTryEvent e = args.Event as WeaponGrappleTryEvent;
            // A blocked try marks the block, ends the attack and starts the owner's dizziness,
            // which SlapAnimator turns into the timed stun.
            if(e.Weapon == this && e.IsBlocked) {
                HasBeenBlocked = true;
                EndAttack(false);
                m_dizzinessSlapAction.Start();
            }
        }

        private void OnWeaponHitEventHandler(PankapuEventArgs args) {
            WeaponHitEvent e = args.Event as WeaponHitEvent;
            // Blocked hits do not count as hits.
            if(e.Weapon == this && e.IsBlocked == false) {
                HasHit = true;
            }
        }

        /// <summary>
        /// Called by SlapAnimator when the destun ends and on the owner's despawn start.
        /// </summary>
        public void EndDizziness() {
            m_dizzinessSlapAction.Stop();
        }

        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e) {
            base.onAnimationEvent(trackEntry, e);

            if(e.Data.Name == "throw") {
                for(int i = 0; i < GrappledActors.Count; i++) {
                    // Each actor is thrown at speed 15 toward the facing side, with 5 degrees
                    // converted to radians.
                    GrappledActors[i].StartThrow(LookingToTheRight ? 15f : -15f, 5f * Mathf.Deg2Rad, true);
                }

                ReleaseActors();
            }
        }
    }
}
