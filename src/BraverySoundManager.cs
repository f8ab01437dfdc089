/*
 * Plays the player's Bravery combat sounds through FMOD emitters in response to gameplay events
 * and Spine animation events. OnEnable registers nine handlers with EventDispatcher at Condition
 * priority, and OnDisable removes the same nine. Attaching to the skeleton's animation events is
 * deferred until the Spine state exists. Attack start and end handlers pick an emitter by matching
 * the event's weapon against the assigned weapon references or a WeaponID, set FMOD parameters
 * (Combo, End, charge), then play or stop it. HurtEmitter is shared by four handlers: its shield
 * parameter is 0 for dizziness and 1 for blocked hits.
 */
namespace Pankapu
{
    public class BraverySoundManager : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Actor whose own preparation, block, dizziness and hit events produce sounds; the attack
        /// start and end handlers match weapons instead and never look at this field.
        /// </summary>
        public Player Player;
        #region Declarations

        /// <summary>
        /// Spine animation that raises the events handled by OnSkeletonAnimationEvent; OnEnable
        /// reads its state, so it must be assigned.
        /// </summary>
        public Spine.Unity.SkeletonAnimation Skeleton;
        /// <summary>
        /// The weapon references below are compared by identity with the weapon carried by attack
        /// events, so they must be the same instances the player uses.
        /// </summary>
        [UnityEngine.Header("Weapons")]
        public AbstractWeapon SwordGround;
        public FMODUnity.StudioEventEmitter SwordGroundEmitter;
        public AbstractWeapon SwordAir;
        public FMODUnity.StudioEventEmitter SwordAirEmitter;
        public AbstractWeapon SwordThrow;
        public FMODUnity.StudioEventEmitter SwordThrowEmitter;
        [UnityEngine.Header("Explosion")]
        public AbstractWeapon Explosion;
        public AbstractWeapon UspewaExplosion;
        public FMODUnity.StudioEventEmitter ExplosionChargeEmitter;
        public FMODUnity.StudioEventEmitter ExplosionEmitter;

        [UnityEngine.Header("Inyan")]
        public FMODUnity.StudioEventEmitter InyanLaserBeamEmitter;
        public FMODUnity.StudioEventEmitter ThrowInyanMineEmitter;
        public FMODUnity.StudioEventEmitter InyanRodeoCrystalEmitter;

        [UnityEngine.Header("Timako")]
        public AbstractWeapon TimakoBoost;
        public FMODUnity.StudioEventEmitter TimakoBoostEmitter;

        [UnityEngine.Header("Misc")]
        public FMODUnity.StudioEventEmitter HurtEmitter;
        public FMODUnity.StudioEventEmitter ShieldEmitter;

        /// <summary>
        /// These strings must match the parameter names defined on the FMOD events, or setting them
        /// has no effect on the sound.
        /// </summary>
        public const string PARAM_NAME_COMBO = "Combo";
        public const string PARAM_NAME_END = "End";
        public const string PARAM_NAME_CHARGE = "charge";
        public const string PARAM_NAME_SHIELD = "shield";

        #endregion
        #region UnityMethods

        void Awake()
        {
        }
        /// <summary>
        /// Destroy this instance.
        /// </summary>
        void OnDestroy()
        {
            // Clears every inspector reference when the component is destroyed.
            this.Player = null;
            #region Declarations

            this.Skeleton = null;
            this.SwordGround = null;
            this.SwordGroundEmitter = null;
            this.SwordAir = null;
            this.SwordAirEmitter = null;
            this.SwordThrow = null;
            this.SwordThrowEmitter = null;
            this.Explosion = null;
            this.UspewaExplosion = null;
            this.ExplosionChargeEmitter = null;
            this.ExplosionEmitter = null;
            this.InyanLaserBeamEmitter = null;
            this.ThrowInyanMineEmitter = null;
            this.InyanRodeoCrystalEmitter = null;
            this.TimakoBoost = null;
            this.TimakoBoostEmitter = null;
            this.HurtEmitter = null;
            this.ShieldEmitter = null;

            #endregion
        }
        #endregion

        private void OnEnable()
        {
            // Each registration here has a matching removal in OnDisable with the same event type,
            // priority and delegate; changing one side without the other leaves a handler
            // registered.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, this.onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, this.onAttackPreparationEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, this.onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, this.onAttackEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Condition, this.onBlockStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, this.onDizzinnessStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, this.onActorHitEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, this.onWeaponGrappleTryEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, this.onWeaponHitEventHandler);

            // The Spine state can still be null if the SkeletonAnimation has not initialised yet;
            // in that case the listener is attached later from StateCreated.
            if (this.Skeleton.state != null)
            {
                this.AddSkeletonEventHandler();
            }
            else
            {
                // Deferred path: OnSkeletonStateCreatedEventHandler attaches the animation
                // listener once the state is built.
                this.Skeleton.StateCreated += this.OnSkeletonStateCreatedEventHandler;
            }
        }

        private void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, this.onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, this.onAttackPreparationEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, this.onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, this.onAttackEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Condition, this.onBlockStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, this.onDizzinnessStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, this.onActorHitEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, this.onWeaponGrappleTryEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, this.onWeaponHitEventHandler);

            // Detaches the animation listener attached in AddSkeletonEventHandler.
            this.Skeleton.state.Event -= this.OnSkeletonAnimationEvent;
        }

        private void AddSkeletonEventHandler()
        {
            this.Skeleton.state.Event += this.OnSkeletonAnimationEvent;
        }

        /// <summary>
        /// Unsubscribes itself first, so the animation listener is attached only once per creation
        /// of the state.
        /// </summary>
        private void OnSkeletonStateCreatedEventHandler(object sender, System.EventArgs e)
        {
            this.Skeleton.StateCreated -= this.OnSkeletonStateCreatedEventHandler;
            this.AddSkeletonEventHandler();
        }

        private void OnSkeletonAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            // Compared against the event name set in the Spine animation data.
            if (e.Data.Name == "footSoundFX")
            {
            }
        }

        private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            // The as-cast relies on the dispatcher passing only AttackPreparationStartEvent for
            // this event type.
            var @event = args.Event as AttackPreparationStartEvent;
            if (@event.Weapon.Owner == this.Player)
            {
                // Any weapon owned by the player starts the charge sound, not only the explosion;
                // onAttackPreparationEndEventHandler stops it under the same owner test.
                this.ExplosionChargeEmitter.Play();
            }
        }

        private void onAttackPreparationEndEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as AttackPreparationEndEvent;
            if (@event.Weapon.Owner == this.Player)
            {
                this.ExplosionChargeEmitter.Stop();
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as AttackStartEvent;
            // The first matching branch wins; identity checks against the assigned weapons come
            // before the WeaponID checks.
            if (@event.Weapon == this.SwordGround)
            {
                // A fresh one-entry Params array replaces the emitter's parameters before Play, so
                // the sound uses this swing's combo index; for example, combo 2 sets Combo to 2.
                FMODUnity.ParamRef comboParam = new FMODUnity.ParamRef();
                comboParam.Name = PARAM_NAME_COMBO;
                comboParam.Value = @event.Combo;

                this.SwordGroundEmitter.Params = new FMODUnity.ParamRef[1] { (FMODUnity.ParamRef)comboParam };
                this.SwordGroundEmitter.Play();
            }
            else if (@event.Weapon == this.SwordAir)
            {
                FMODUnity.ParamRef comboParam = new FMODUnity.ParamRef();
                comboParam.Name = PARAM_NAME_COMBO;
                comboParam.Value = @event.Combo;
             
                this.SwordAirEmitter.Params = new FMODUnity.ParamRef[1] { (FMODUnity.ParamRef)comboParam };
                this.SwordAirEmitter.Play();
            }
            else if (@event.Weapon == this.SwordThrow)
            {
                // End is reset to 0 at launch and set to 1 in onAttackEndEventHandler, so the
                // throw sound is never stopped outright and only receives the End parameter.
                this.SwordThrowEmitter.SetParameter(PARAM_NAME_END, 0);
                this.SwordThrowEmitter.Play();
            }
            else if (@event.Weapon == this.Explosion ||
                     @event.Weapon == this.UspewaExplosion)
            {
                FMODUnity.ParamRef chargeParam = new FMODUnity.ParamRef();
                chargeParam.Name = PARAM_NAME_CHARGE;
                // Both explosion weapons play with charge fixed at 3.
                chargeParam.Value = 3;

                this.ExplosionEmitter.Params = new FMODUnity.ParamRef[1] { (FMODUnity.ParamRef)chargeParam };
                this.ExplosionEmitter.Play();
            }
            else if (@event.Weapon.WeaponID == EWeaponID.BraveryInyanLaserBeam)
            {
                this.InyanLaserBeamEmitter.Play();
            }
            else if (@event.Weapon.WeaponID == EWeaponID.BraveryInyanMineThrower)
            {
                this.ThrowInyanMineEmitter.Play();
            }
            else if (@event.Weapon.WeaponID == EWeaponID.BraveryInyanRodeoCrystalThrower)
            {
                this.InyanRodeoCrystalEmitter.Play();
            }
            else if (@event.Weapon == this.TimakoBoost)
            {
                this.TimakoBoostEmitter.Play();
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as AttackEndEvent;
            // Only the ground sword, air sword, sword throw and laser beam react to attack end;
            // mine, crystal, explosion and Timako sounds play out.
            if (@event.Weapon == this.SwordGround)
            {
                this.SwordGroundEmitter.Stop();
            }
            else if (@event.Weapon == this.SwordAir)
            {
                this.SwordAirEmitter.Stop();
            }
            else if (@event.Weapon == this.SwordThrow)
            {
                // The throw emitter keeps playing and only receives End = 1.
                this.SwordThrowEmitter.SetParameter(PARAM_NAME_END, 1);
            }
            else if (@event.Weapon.WeaponID == EWeaponID.BraveryInyanLaserBeam)
            {
                this.InyanLaserBeamEmitter.Stop();
            }
        }

        private void onBlockStartEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as BlockStartEvent;
            if (@event.Actor == this.Player)
            {
                this.ShieldEmitter.Play();
            }
        }

        private void onDizzinnessStartEventHandler(PankapuEventArgs args)
        {
            // Dizziness plays the hurt sound with shield 0, the unblocked variant.
            var @event = args.Event as DizzinnessStartEvent;

            if (@event.Actor == this.Player)
            {
                // Each handler builds a new one-entry Params array, overwriting whatever the
                // previous hurt or block sound set.
                FMODUnity.ParamRef block = new FMODUnity.ParamRef();
                block.Name = PARAM_NAME_SHIELD;
                block.Value = 0.0f;

                this.HurtEmitter.Params = new FMODUnity.ParamRef[] { block };
                this.HurtEmitter.Play();
            }
        }

        private void onActorHitEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as ActorHitEvent;

            // All three conditions are required: the player is involved, the hit was blocked, and
            // the player is one of the blockers.
            if (@event.Actors.Contains(this.Player) && @event.IsBlocked && @event.BlockingActors.Contains(this.Player))
            {
                // Plays only when the other actor in the hit, found relative to the player, has
                // damage above zero.
                if (@event.FindOtherActor(this.Player).ActorHitDamages > 0.0f)
                {
                    FMODUnity.ParamRef block = new FMODUnity.ParamRef();
                    block.Name = PARAM_NAME_SHIELD;
                    block.Value = 1f;

                    this.HurtEmitter.Params = new FMODUnity.ParamRef[] { block };
                    this.HurtEmitter.Play();
                }
            }
        }

        private void onWeaponGrappleTryEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as WeaponGrappleTryEvent;

            // A blocked grapple attempt with the player among the targets plays the block variant
            // (shield 1).
            if (@event.Targets.Contains(this.Player) && @event.IsBlocked)
            {
                FMODUnity.ParamRef block = new FMODUnity.ParamRef();
                block.Name = PARAM_NAME_SHIELD;
                block.Value = 1f;

                this.HurtEmitter.Params = new FMODUnity.ParamRef[] { block };
                this.HurtEmitter.Play();
            }
        }

        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as WeaponHitEvent;

            // A blocked weapon hit whose target is the player plays the block variant (shield 1).
            if (@event.Target == this.Player && @event.IsBlocked)
            {
                FMODUnity.ParamRef block = new FMODUnity.ParamRef();
                block.Name = PARAM_NAME_SHIELD;
                block.Value = 1f;

                this.HurtEmitter.Params = new FMODUnity.ParamRef[] { block };
                this.HurtEmitter.Play();
            }
        }
    }
}
