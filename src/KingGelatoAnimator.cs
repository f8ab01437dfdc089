/*
 * Drives the boss's Spine body animation, its size and the main camera from the controller's state
 * and from global game events. The controller's phase and stun events, plus dispatcher events for
 * attacks, weapon deactivation and life points, start animations. Each blocking animation raises
 * BlockingAnimationCount, and the end of a matching animation (or AttackEnd) lowers it again. The
 * body shrinks between entries of Scales as life falls within a phase. The camera stays fixed
 * until the boss gets close enough, then centres on it. On death a separate FX skeleton plays a
 * chained sequence that hides the body and finally ends the despawn.
 */
using System;
using static Pankapu.Helper.Math;
using UnityEngine;

namespace Pankapu
{
    public class KingGelatoAnimator : DizzyActorAnimator
    {
        #region Attributes
        public Spine.Unity.SkeletonAnimation Body;
        public Transform CollidersContainer;
        public KingGelatoController Controller;
        public Spine.Unity.SkeletonAnimation DeathFX;
        /// <summary>
        /// Read at CurrentPhase and CurrentPhase + 1 in updateScale, so it needs an entry one past
        /// every phase the boss reaches.
        /// </summary>
        public float[] Scales;
        /// <summary>
        /// Length of the stun-end tail: with MudjinStunDuration 5.0 and this 0.833, Run switches to
        /// the stun-end clip once the stun timer passes 4.167.
        /// </summary>
        public float StunEndDuration = 0.833f;

        private KingGelato m_actor;
        private Spine.Bone m_root;
        /// <summary>
        /// Latched to true once in Run and never reset here; until then updateCamera returns
        /// without touching the camera.
        /// </summary>
        private bool m_updateCameraPosition;

        private const string STUN_END_PHASE_2_ANIMATION = "OK_stun_end_phase02";
        #endregion Attributes

        #region Properties
        public float CameraOffset
        {
            get
            {
                GameCamera gameCamera = InSceneSingleton<GameManager>.Singleton.MainCamera;
                Camera cam = gameCamera.Camera;
                // Half the visible camera width plus half the boss collider width, minus 5.
                // Example: orthographicSize 5 and aspect 16/9 give 8.889; a 6-unit-wide collider
                // adds 3 − 5 = −2, for an offset of 6.889.
                return cam.orthographicSize * cam.aspect + ((Actor.PositionCollider.Bounds.size.x * 0.5f) - 5f);
            }
        }
        #endregion Properties

        #region Methods
        protected override void initializeVars()
        {
            m_updateCameraPosition = false;
        }

        #region Unity
        protected override void Awake()
        {
            base.Awake();

            // updateScale reads life and phase values through this cast, so Actor has to be a
            // KingGelato.
            m_actor = Actor as KingGelato;

            Skeleton = Body;

			// The ROOT bone is what updateScale scales to shrink the whole skeleton.
			m_root = Body.Skeleton.FindBone("ROOT");

            // Subscribed in Awake and removed only in OnDestroy, so stun changes are still heard
            // while the component is disabled.
            Controller.MudjinStunTimerEnabledChanged += onControllerMudjinStunTimerEnabledChangeEventHandler;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Body = null;

            CollidersContainer = null;

            // Unity's overloaded bool check skips the unsubscribe when the controller has already
            // been destroyed.
            if(Controller)
            {
                Controller.MudjinStunTimerEnabledChanged -= onControllerMudjinStunTimerEnabledChangeEventHandler;
            }
            Controller = null;

            DeathFX = null;

            m_actor = null;
            m_root = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Registered at Display priority; OnDisable removes the same five handlers.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackStartEventHandler));
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackEndEventHandler));
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, new PankapuEventHandler(onWeaponDesactivationEventHandler));
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, new PankapuEventHandler(onLifePointsChangeEventHandler));
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsMinValueChange, EventDispatcher.EPriority.Display, onLifePointsMinValueChangeEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackStartEventHandler));
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackEndEventHandler));
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, new PankapuEventHandler(onWeaponDesactivationEventHandler));
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, new PankapuEventHandler(onLifePointsChangeEventHandler));
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsMinValueChange, EventDispatcher.EPriority.Display, onLifePointsMinValueChangeEventHandler);
        }
        #endregion Unity

        protected override void PlayAppropriateAnimationImpl()
        {
            if(Controller.Move)
            {
                // The run clip name uses the 1-based phase with two digits, e.g. CurrentPhase 1
                // gives "OK_run_phase02".
                PlayAnimation("OK_run_phase" + (Controller.CurrentPhase + 1).ToString("00"), true, 0.0f, 0.0f);
            }
            else
            {
                PlayAnimation(IdleAnimation, true, 0.0f, 0.0f);
            }
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Initialize camera
            GameCamera gameCamera = InSceneSingleton<GameManager>.Singleton.MainCamera;
            // The camera is pinned where it stands during the spawn; updateCamera switches it to
            // Centered only after Run latches m_updateCameraPosition.
            gameCamera.CameraType = GameCamera.ECameraType.Fixed;
            gameCamera.FixedPosition = gameCamera.Position;

            updateScale();

            // Paired with the unsubscribe at the start of despawnStartImpl.
            Controller.CurrentPhaseChanged += onControllerPhaseChanged;
        }

        protected override void endSpawnImpl(SpawnEndEvent e)
        {
            base.endSpawnImpl(e);
            updateCamera();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            Controller.CurrentPhaseChanged -= onControllerPhaseChanged;
            
            // Other despawn IDs only drop the phase subscription and play nothing.
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                DeathFX.gameObject.SetActive(true);
                // Five clips are queued on track 0; the Complete handler acts on the fourth, which
                // hides the body, and on the fifth, which ends the despawn.
                DeathFX.state.SetAnimation(0, "KingGelato_00_start", false);
				DeathFX.state.AddAnimation(0, "KingGelato_01_prepop", false, 0.0f);
				DeathFX.state.AddAnimation(0, "KingGelato_02_pop", false, 0.0f);
				DeathFX.state.AddAnimation(0, "KingGelato_03_loop", false, 0.0f);
				DeathFX.state.AddAnimation(0, "KingGelato_04_dissolve", false, 0.0f);
                DeathFX.state.Complete += onDeathFXAnimationCompleteEventHandler;

                AutoCreationSingleton<GamePadManager>.Singleton.SetVibration(1.0f, 1.0f, 6.0f);
                InSceneSingleton<GameManager>.Singleton.MainCamera.ShakeShakeShake(Vector2.zero, 6.5f, true, new Vector2(0.3f, 0.3f), EEasingType.Linear);
                TweenTint(new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, 2.5f, EEasingType.Linear, 5.0f, true, EEasingType.Linear, 1.0f);
                // Keeps the blocking count raised so the death clip is not replaced by
                // PlayAppropriateAnimationImpl.
                BlockingAnimationCount++;
                PlayAnimation(DEATH);
            }
        }

        private void onDeathFXAnimationCompleteEventHandler(Spine.TrackEntry trackEntry)
        {
            string animationName = trackEntry.Animation.Name;
			// Complete fires for every entry in the queue, so the clip name picks the step.
			if(animationName.Equals("KingGelato_03_loop"))
			{
				Body.gameObject.SetActive(false);
			}
			else if(animationName.Equals("KingGelato_04_dissolve"))
			{
				// Unsubscribed before EndDespawn so no later completion reaches this handler
				// again.
				DeathFX.state.Complete -= onDeathFXAnimationCompleteEventHandler;
				Actor.EndDespawn();
			}
        }

        public override void Run()
        {
            base.Run();

            if(!m_updateCameraPosition)
            {
                GameCamera cam = InSceneSingleton<GameManager>.Singleton.MainCamera;
                // Latches as soon as the boss is within CameraOffset of the camera centre: with
                // the camera at x 100 and an offset of 6.889, this happens once the boss reaches x
                // 93.111.
                if(Actor.Position.x >= cam.Position.x - CameraOffset)
                {
                    m_updateCameraPosition = true;
                    updateCamera();
                }
            }

            // Near the end of a stun, jumps to the stun-end clip and passes the time already past
            // the threshold. Example: timer 4.5 against threshold 4.167 passes 0.333.
            if(Controller.MudjinStunTimerEnabled && Controller.MudjinStunTimer > Controller.MudjinStunDuration - StunEndDuration)
            {
                // Without this guard the clip would restart on every frame for the rest of the
                // stun.
                if(CurrentTrackEntry.Animation.Name != STUN_END_PHASE_2_ANIMATION)
                {
                    PlayAnimation(STUN_END_PHASE_2_ANIMATION, false, Controller.MudjinStunTimer - (Controller.MudjinStunDuration - StunEndDuration), 0.0f);
                }
            }
        }

        private void onControllerPhaseChanged(object sender, EventArgs e)
        {
            // The controller raises the event after storing the new phase, so this name runs from
            // the new phase to the next one: moving from phase 0 to 1 gives
            // "OK_phase01_to_phase02".
            string phaseChange = "OK_phase" + (Controller.CurrentPhase).ToString("00") + "_to_phase" + (Controller.CurrentPhase + 1).ToString("00");
            BlockingAnimationCount++;
            // If phase 2 arrives while a stun clip is showing, the stun-end clip plays first and
            // the transition follows. If the stun-end clip is already playing, the transition is
            // queued behind it.
            if(Controller.CurrentPhase == 2 && CurrentTrackEntry.Animation.Name.StartsWith("OK_stun_"))
            {
                if(CurrentTrackEntry.Animation.Name != STUN_END_PHASE_2_ANIMATION)
                {
                    PlayAnimations(new AnimationInfo(STUN_END_PHASE_2_ANIMATION), new AnimationInfo(phaseChange));
                }
                else
                {
                    AddAnimation(phaseChange);
                }
            }
            else
            {
                PlayAnimation(phaseChange);
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // These events are global, so only the boss's own weapon is handled.
            if(e.Weapon.Owner == Actor)
            {
                BlockingAnimationCount++;
                // The count raised here is lowered by this boss's AttackEnd event.
                PlayAnimations(new AnimationInfo("OK_laserBeam_01_startup", false), new AnimationInfo("OK_laserBeam_02_loop", true));
            }
        }

        private void onWeaponDesactivationEventHandler(PankapuEventArgs args)
        {
            WeaponDesactivationEvent e = args.Event as WeaponDesactivationEvent;
            if (e.Weapon.Owner == Actor)
            {
                // When this clip ends, onAnimationEndEventHandler calls LaserBeam.EndAttack.
                PlayAnimation("OK_laserBeam_03_end");
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;
            if (e.Weapon.Owner == Actor)
            {
                BlockingAnimationCount--;
            }
        }

        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;
            if(e.Target.Equals(Actor))
            {
                updateScale();
            }
        }

        private void onLifePointsMinValueChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsMinValueChangeEvent e = args.Event as LifePointsMinValueChangeEvent;
            if(e.Target == Actor)
            {
                updateScale();
            }
        }

        private void updateScale()
        {
            // Fraction of this phase's life still above the minimum. Example: Value 60, MinValue
            // 20 and PhaseLifePoints 100 give 40 / 80 = 0.5. With Scales[p] = 1 and Scales[p+1] =
            // 0.6, the Lerp then gives 0.8.
            float lifePercent = ((float)(m_actor.LifePointsFeature.Value - m_actor.LifePointsFeature.MinValue) / (float)(m_actor.PhaseLifePoints[Controller.CurrentPhase] - m_actor.LifePointsFeature.MinValue));
            lifePercent = Mathf.Lerp(Scales[Controller.CurrentPhase + 1], Scales[Controller.CurrentPhase], lifePercent);
       	    // Bone and collider container get the same scale so hitboxes match the visible body.
       	    m_root.ScaleX = lifePercent;
            m_root.ScaleY = lifePercent;
            CollidersContainer.localScale = new Vector3(lifePercent, lifePercent, lifePercent);
            // CameraOffset depends on the collider width, so the camera offset is refreshed after
            // every rescale.
            updateCamera();
        }

        private void updateCamera()
        {
            // Ne pas modifier la position de la caméra tant que le joueur n'est pas entrée dans le boss-battle!
            if(!m_updateCameraPosition)
            {
                return;
            }

            GameCamera gameCamera = InSceneSingleton<GameManager>.Singleton.MainCamera;

            // Mettre la caméra en mode centré et en mode FixedFrame
            gameCamera.ForcedModeEnabled = false;
            gameCamera.CameraType = GameCamera.ECameraType.Centered;
            gameCamera.Target = CachedTransform;
            // Horizontal offset is CameraOffset; the vertical offset keeps the camera's current
            // height relative to the boss.
            gameCamera.TargetOffset = new Rect(CameraOffset, gameCamera.Position.y - Position.y, 0.0f, 0.0f);
        }

        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);
            string animationName = trackEntry.Animation.Name;
            // Ends the blocking that onControllerPhaseChanged started and lets the boss move
            // again.
            if(animationName == "OK_phase01_to_phase02" || animationName == "OK_phase02_to_phase03")
            {
                BlockingAnimationCount--;
                Controller.Move = true;
            }
            else if(animationName == STUN_END_PHASE_2_ANIMATION)
            {
                BlockingAnimationCount--;
                // In phase 2 the queued transition clip resumes movement instead, so the stun end
                // only lowers the count.
                if(Controller.CurrentPhase < 2)
                {
                    Controller.Move = true;
                }
            }
            else if(animationName == "OK_laserBeam_03_end")
            {
                // Stoppe l'attaque
                m_actor.LaserBeam.EndAttack(false);
            }
        }

        private void onControllerMudjinStunTimerEnabledChangeEventHandler(object sender, EventArgs e)
        {
            // Only the switch to enabled plays anything; the stun ends through Run and the
            // stun-end clip.
            if(Controller.MudjinStunTimerEnabled)
            {
                BlockingAnimationCount++;
                PlayAnimations(new AnimationInfo("OK_stun_start_phase02", false), new AnimationInfo("OK_stun_loop_phase02", true));
            }
        }
        #endregion Methods
    }
}
