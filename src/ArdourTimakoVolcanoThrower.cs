/*
 * Invoking weapon that, on "colliderActive" during its attack, spawns a volcano object and ends
 * the previous volcano's attack first, so only the newest is active. initializeObject copies the
 * owner's gravity behaviour and sets a flat launch velocity flipped by facing. It places the
 * object the same way the mine thrower does: the spawn x is moved back to the owner's x when the
 * collider box would overlap an obstacle. It then passes the owner, skeleton and damage source to
 * the volcano, which fires the projectiles itself.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourTimakoVolcanoThrower : InvokingWeapon
    {
        #region Fields
        public GravityBehaviourSelector OwnerGravityBehaviourSelector;
        public LayerMask ObstacleLayer;

        public float ThrowPower = 20f;
        public float ThrowAngle = 2f;

        private ArdourTimakoVolcano m_throwedObject;
        #endregion

        #region MonoBehaviourMessages
        protected override void OnDestroy()
        {
            base.OnDestroy();

            OwnerGravityBehaviourSelector = null;
            m_throwedObject = null;
        }
        #endregion

        #region Spine.AnimationState.EventDelegate
        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if ((IsAttacking == true) && (e.Data.Name == "colliderActive"))
            {
                InvokeObject(0);
            }
        }
        #endregion

        #region InvokingWeaponMessages
        protected override void initializeObject(GameElement invokedObject, float timeElapsedSinceThrow)
        {
            // Unity's bool conversion skips a null or destroyed earlier volcano.
            if (m_throwedObject)
            {
                m_throwedObject.EndAttack(false);
            }

            GravityGameElement inst = invokedObject.GetComponent<GravityGameElement>();

            inst.CacheTransform();
            inst.CopyBehaviour(OwnerGravityBehaviourSelector.SelectedBehaviour);

            float angleRadian = Mathf.Deg2Rad * ThrowAngle;
            // With power 20 at 2 degrees, x is about ±19.99 and y about 0.70, so the volcano
            // launches almost horizontally.
            inst.LocalVelocity = new Vector2(Mathf.Cos(angleRadian) * (LookingToTheRight ? ThrowPower : -ThrowPower), Mathf.Sin(angleRadian) * Mathf.Abs(ThrowPower));

            // Circle gravity skips the obstacle test and spawns at the weapon.
            if (inst.GravityBehaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle)
            {
                inst.Position = Position;
            }
            else
            {

                // The collider box is centred on the weapon position plus the offset, as in the
                // mine thrower.
                Vector2 min = new Vector2(Position.x - inst.PositionCollider.size.x / 2 + inst.PositionCollider.offset.x, Position.y - inst.PositionCollider.size.y / 2 + inst.PositionCollider.offset.y);
                Vector2 max = new Vector2(Position.x + inst.PositionCollider.size.x / 2 + inst.PositionCollider.offset.x, Position.y + inst.PositionCollider.size.y / 2 + inst.PositionCollider.offset.y);

                Collider2D collision = Physics2D.OverlapArea(min, max, (int)ObstacleLayer);

                if (collision)
                {
                    inst.Position = new Vector3(Owner.Position.x, Position.y, Position.z);
                }
                else
                {
                   inst.Position = Position;
                }
            }

            // Expects an ArdourTimakoVolcano on the same object as the GravityGameElement. It is
            // remembered so the next invoke can end it.
            m_throwedObject = inst.GetComponent<ArdourTimakoVolcano>();
            m_throwedObject.Owner = Owner;

            m_throwedObject.Skeleton = Skeleton;

            // The volcano shares this weapon's damage source, so its throws scale with this
            // weapon's damage.
            m_throwedObject.RelativeDamagesSource = RelativeDamagesSource;
        }
        #endregion
    }
}
