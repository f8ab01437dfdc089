/*
 * Drives the Bravery aegis's visual effects for the player. It covers attack preparation, the
 * Timako block effect, a landing effect after a special air attack, and a looping head-flame
 * animation for special skins. Handlers registered in OnEnable react only to events concerning
 * Player, toggling objects or setting a flag. Run later consumes the flag set by the ground change
 * handler. The nebula group is read from save data on enable and from NebulaChange events, and is
 * used only to gate the Timako block effect.
 */
using UnityEngine;
using Pankapu;
using Spine;
using Pankapu.Helper;
using UnityEngine.Serialization;

namespace Pankapu
{
    public class BraveryAegisDisplay : AegisDisplay
    {
        #region Public members
        public Player               Player;

        [Header( "Attack Preparation" )]
        public ParticleSystemController   AttackPreparationFX;
        public GameObject           AttackPreparationReadyFX;
        public Transform            RodeoAttackLandFX;

        [Header( "Timako" )]
        [FormerlySerializedAs("Nebula3BlockFX")]
        public GameObject           TimakoBlockFX;
        #endregion

        #region Private members
        /// <summary>
        /// Set by the ground change handler and cleared in Run, deferring the landing effect to the
        /// next Run call.
        /// </summary>
        private bool                        m_displayRodeoFX;
        /// <summary>
        /// Updated only by checkNebula; a null nebula is stored as Undefined.
        /// </summary>
        private NebulaData.ENabulaGroup     m_currentNebula;
        #endregion

        #region Awake/Destroy
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Player = null;
            AttackPreparationFX = null;
            AttackPreparationReadyFX = null;
            RodeoAttackLandFX = null;
            TimakoBlockFX = null;
        }
        #endregion

        #region UnityFunctions
        protected override void OnEnable()
        {
            base.OnEnable();

            // Reset so a landing flagged before the display was disabled is not shown on
            // re-enable.
            m_displayRodeoFX = false;
            if ( GameDataManager.Singleton.CurrentData != null ) {
                checkNebula( NebulaData.GetById( GameDataManager.Singleton.CurrentData.GetEquipedNebula( EAegisType.Bravery ) ) );
            }
            checkSpecialSkinAnimation();

            EventDispatcher.Singleton.addEventHandler( EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, onAttackPreparationStartEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.AttackPreparationReady, EventDispatcher.EPriority.Display, onAttackPreparationReadyEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, onAttackPreparationEndEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.BlockStart, EventDispatcher.EPriority.Display, onBlockStartEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.BlockEnd, EventDispatcher.EPriority.Display, onBlockEndEventHandler );
            EventDispatcher.Singleton.addEventHandler( EEventType.GroundChange, EventDispatcher.EPriority.Display, onGroundChangeEventHandler );
            // Registered at Condition priority, unlike the other handlers here, which use Display
            // priority.
            EventDispatcher.Singleton.addEventHandler( EEventType.NebulaChange, EventDispatcher.EPriority.Condition,  OnNebulaChangeEventHandler );
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler( EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, onAttackPreparationStartEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.AttackPreparationReady, EventDispatcher.EPriority.Display, onAttackPreparationReadyEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, onAttackPreparationEndEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.BlockStart, EventDispatcher.EPriority.Display, onBlockStartEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.BlockEnd, EventDispatcher.EPriority.Display, onBlockEndEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.GroundChange, EventDispatcher.EPriority.Display, onGroundChangeEventHandler );
            EventDispatcher.Singleton.removeEventHandler( EEventType.NebulaChange, EventDispatcher.EPriority.Condition,  OnNebulaChangeEventHandler );
        }
        #endregion

        #region AbstractDisplay
        /// <summary>
        /// Shows the landing effect once per flagged landing. When the player is grounded, the
        /// effect is parented to the ground's transform so it moves with that ground; otherwise it
        /// keeps its current parent.
        /// </summary>
        public override void Run()
        {
            base.Run();

            if ( m_displayRodeoFX ) {
                RodeoAttackLandFX.gameObject.SetActive( true );
                if ( Player.IsGrounded ) {
                    RodeoAttackLandFX.SetParent( Player.Ground.GetComponent<Transform>() );
                }
                m_displayRodeoFX = false;
            }
        }
        #endregion

        #region Event handlers
        private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent e = args.Event as AttackPreparationStartEvent;
            // Preparation events for weapons owned by other actors are ignored; the same owner
            // check applies to the ready and end handlers.
            if ( e.Weapon.Owner == Player ) {
                AttackPreparationFX.gameObject.SetActive( true );
                AttackPreparationFX.Play();
            }
        }

        private void onAttackPreparationReadyEventHandler(PankapuEventArgs args)
        {
            AttackPreparationReadyEvent e = args.Event as AttackPreparationReadyEvent;
            if ( e.Weapon.Owner == Player ) {
                AttackPreparationReadyFX.SetActive( true );
            }
        }

        private void onAttackPreparationEndEventHandler(PankapuEventArgs args)
        {
            AttackPreparationEndEvent e = args.Event as AttackPreparationEndEvent;
            if ( e.Weapon.Owner == Player ) {
                // Only stops the particle system; the object is left active.
                AttackPreparationFX.Stop();
            }
        }

        private void onBlockStartEventHandler(PankapuEventArgs args)
        {
            BlockStartEvent e = (args.Event as BlockStartEvent);
            // Both block handlers also require Timako, so the effect is toggled only while that
            // group is equipped.
            if ( e.Actor == Player && m_currentNebula == NebulaData.ENabulaGroup.Timako ) {
                TimakoBlockFX.SetActive( true );
            }
        }

        private void onBlockEndEventHandler(PankapuEventArgs args)
        {
            BlockEndEvent e = (args.Event as BlockEndEvent);
            if ( e.Actor == Player && m_currentNebula == NebulaData.ENabulaGroup.Timako ) {
                TimakoBlockFX.SetActive( false );
            }
        }

        private void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent e = (args.Event as GroundChangeEvent);
            // Ground changes on a spawn frame are ignored; a real landing while the special air
            // weapon is attacking flags the landing effect.
            if ( !e.FromSpawnFrame && e.Target.Equals( Player ) && Player.IsGrounded && Aegis.SpecialAirWeapon.IsAttacking ) {
                m_displayRodeoFX = true;
            }
        }

        private void OnNebulaChangeEventHandler(PankapuEventArgs args)
        {
            NebulaChangeEvent e = args.Event as NebulaChangeEvent;
            checkNebula( e.NewNebula );
        }
        #endregion

        #region Private functions
        private void checkNebula(NebulaData nebula) {
            m_currentNebula = nebula ? nebula.Group : NebulaData.ENabulaGroup.Undefined;
        }

        protected override void updateSkin()
        {
            base.updateSkin();
            checkSpecialSkinAnimation();
        }

        protected override void updateSkinSlots()
        {
            // Only the sword blade slot follows the skin.
            updateSkinSlot( "Sword_Blade", "sword_blade" );
        }

        /// <summary>
        /// Returns early until the skeleton animation state exists. A special skin plays the
        /// head-flame loop on track 1, layered over other tracks; otherwise the Flame attachment is
        /// removed and track 1 cleared.
        /// </summary>
        private void checkSpecialSkinAnimation() {
            if ( Body.state == null ) {
                return;
            }
            if ( PlayerPreferences.Singleton.SpecialSkin != ESpecialSkin.None ) {
                Body.state.SetAnimation( 1, "OK_HeadFlame", true );
            }
            else {
                Body.Skeleton.SetAttachment( "Flame", null );
                Body.state.ClearTrack( 1 );
            }
        }
        #endregion
    }
}
