/*
 * Each compute step, while the weapon is not attacking, the actor turns to face the enemy target
 * unless that is switched off or the actor is dizzy. The local WeaponRange is then converted to
 * world space and the weapon is used when it overlaps the target's hit collider bounds.
 */
using UnityEngine;

namespace Pankapu {
    public class SlapController : ActorController {
        public Slap Slap;

        /// <summary>
        /// Local-space rectangle (x, y, width, height), 2 by 2 at the origin by default.
        /// </summary>
        public Rect WeaponRange = new Rect(0f, 0f, 2f, 2f);

        public bool TurnToTarget = true;

        protected override void OnDestroy() {
            base.OnDestroy();
            Slap = null;
        }

        protected override void initializeVars() {
        }

        protected override void compute(float deltaTime) {
            if(Slap.Weapon.IsAttacking == false) {
                if(TurnToTarget == true && Slap.IsDizzy == false) {

                    Actor target = InSceneSingleton<GameManager>.Singleton.EnemyTarget;
                    Vector3 targetPosition = target.Position;
                    // Faces right only when the target is strictly to the right; at equal x it
                    // faces left.
                    LookingToTheRight = targetPosition.x > Position.x;
                }

                Rect weaponRangeRect = Pankapu.Helper.Math.ConvertFromLocalToWorldSpace(m_transform, WeaponRange, true);

                Bounds targetBounds = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds;
                // Bounds become a Rect from their min corner: centre (5, 1) and size (2, 4) give
                // Rect(4, -1, 2, 4).
                Rect targetRect = new Rect(targetBounds.center.x - targetBounds.size.x / 2, targetBounds.center.y - targetBounds.size.y / 2, targetBounds.size.x, targetBounds.size.y);

                if(weaponRangeRect.Overlaps(targetRect) == true) {
                    Slap.Weapon.Use();
                }
            }
        }
    }
}
