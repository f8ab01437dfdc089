/*
 * Reads player input each frame and turns it into movement, aegis switches and weapon use on the
 * SpaceChii on the same object. It stays disabled until SpaceChii enables it when spawning ends.
 */
using UnityEngine;

namespace Pankapu
{
    public class SpaceChiiController : ActorController
    {
        public FlyingActorBehaviour Behaviour;
        public float NegativeSpeedMultiplier = 1.0f;
        private SpaceChii m_target;

        protected override void Awake()
        {
            base.Awake();

            m_target = Target as SpaceChii;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Behaviour = null;
            m_target = null;
        }

        protected override void initializeVars()
        {

        }

        public override void PreRun()
        {
            base.PreRun();

            Vector2 inputDirection = PlayerPreferences.GameInput.Move.Value;
            // Only leftward input is scaled, e.g. x -1 with a multiplier of 0.5 becomes -0.5.
            if (inputDirection.x < 0.0f)
            {
                inputDirection.x *= NegativeSpeedMultiplier;
            }
            if (inputDirection.sqrMagnitude > 0.0f)
            {
                m_target.StartMovement();
            }
            else
            {
                m_target.EndMovement();
            }

            // Movement is zeroed unless the character reports it is moving, even when input is
            // non-zero.
            Behaviour.SpeedFactor = m_target.IsMoving ? inputDirection : Vector2.zero;

            // Both the next and previous inputs just toggle, since there are only two aegises.
            if (PlayerPreferences.GameInput.NextAegis.WasPressed || PlayerPreferences.GameInput.PreviousAegis.WasPressed)
            {
                m_target.SwitchAegis();
            }

            // The base attack fires on every frame it is held. The special attack fires only on
            // the frame it is pressed, and not while the base attack is held.
            if (PlayerPreferences.GameInput.BaseAttack.IsPressed)
            {
                m_target.Weapon.Use();
            }
            else if (PlayerPreferences.GameInput.SpecialAttack.WasPressed)
            {
                m_target.SpecialWeapon.Use();
            }
        }

        protected override void compute(float deltaTime)
        {

        }
    }
}
