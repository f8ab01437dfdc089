/*
 * Warps the player from this door to TargetDoor. While the player is in the trigger and the door
 * is unlocked, Run waits for an up input above 0.5 and starts a CutSceneAction; its start begins a
 * forced black tint, whose fade-in end moves the player and resets the camera, and whose full end
 * activates TargetDoor's checkpoint and stops the cutscene. Each handler in the chain unsubscribes
 * itself, so a later press can run it again.
 */
namespace Pankapu
{
    using UnityEngine;

    /// <summary>
    /// The trigger callbacks below need a 2D collider on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class Door : GameElement
    {
        public event System.EventHandler IsLockedChanged;

        #region Methods : public    //===================================

        /// <summary>
        /// Writes the backing field directly, so the initial StartLocked value never raises
        /// IsLockedChanged.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            m_isLocked = StartLocked;
        }

        public override void Run()
        {
            base.Run();

            // m_waitForRelease makes a player who entered already holding up let go first; the
            // IsRunning check keeps a held input from restarting the cutscene mid-sequence.
            if(m_waitForInput && IsLocked == false)
            {
                if(m_waitForRelease)
                {
                    m_waitForRelease = PlayerPreferences.GameInput.Move.Y > 0.5f;
                }

                if(m_waitForRelease == false && PlayerPreferences.GameInput.Move.Y > 0.5f && m_cutScene.IsRunning == false)
                {
                    m_cutScene.CutSceneStart += onCutsceneStartEventHandler;
                    m_cutScene.TargetedActors.Clear();
                    // Cleared first so the player is the only targeted actor, given this door's
                    // Position.
                    m_cutScene.TargetedActors.Add(Player.Singleton, new CutSceneAction.TargetedActorInfo(true, Position, EAegisType.Undefined, true));
                    m_cutScene.Start();
                }
            }
        }
        #endregion
        #region Methods : private   //===================================

        private void onCutsceneStartEventHandler(object sender, System.EventArgs e)
        {
            m_cutScene.CutSceneStart -= onCutsceneStartEventHandler;
            TintManager.Singleton.TweenForcedTintFadeInFinished += onTweenForcedTintFadeInFinished;
            TintManager.Singleton.TweenForcedTintFinished       += onTweenForcedTintFinishedEventHandler;
            TintManager.Singleton.TweenForcedTint(Color.black, 0.5f, 0.5f, Helper.Math.EEasingType.Linear, true, Helper.Math.EEasingType.Linear, 0.5f, false);
        }

        /// <summary>
        /// Unhooks itself, then ungrounds the player, moves it to TargetDoor and puts it back on
        /// the ground. InstantPositionUpdate works as a counter: raised here, lowered in the
        /// finished handler, so the two must stay paired.
        /// </summary>
        private void onTweenForcedTintFadeInFinished(object sender, System.EventArgs args)
        {
            TintManager.Singleton.TweenForcedTintFadeInFinished -= onTweenForcedTintFadeInFinished;
            Player.Singleton.ClearGround();
            Player.Singleton.Position = TargetDoor.Position;
            (Player.Singleton.Behaviour as GravityActorMovementBehaviour).WarpToGround();

            InSceneSingleton<GameManager>.Singleton.MainCamera.InstantPositionUpdate++;
            InSceneSingleton<GameManager>.Singleton.MainCamera.BoxPositionInitialized = false;
            InSceneSingleton<GameManager>.Singleton.MainCamera.UpdatePosition();
        }

        /// <summary>
        /// Activates TargetDoor.Checkpoint, not this door's own Checkpoint, through a pooled
        /// CheckpointActivateAction, then stops the cutscene Run started.
        /// </summary>
        private void onTweenForcedTintFinishedEventHandler(object sender, System.EventArgs args)
        {
            InSceneSingleton<GameManager>.Singleton.MainCamera.InstantPositionUpdate--;
            InSceneSingleton<GameManager>.Singleton.MainCamera.ForcedModeEnabled = false;

            TintManager.Singleton.TweenForcedTintFinished -= onTweenForcedTintFinishedEventHandler;
            CheckpointActivateAction activateCheckpointAction = ActionPool<CheckpointActivateAction>.GetAction();
            activateCheckpointAction.Target = TargetDoor.Checkpoint;
            activateCheckpointAction.Activator = Player.Singleton;
            activateCheckpointAction.LifeGainAllowed = true;
            activateCheckpointAction.Start();

            m_cutScene.Stop();
        }

        /// <summary>
        /// Only the player arms the door; m_waitForRelease records whether up is already held on
        /// entry.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collider)
        {
            if(triggerEnterEnabled == false)
            {
                return;
            }

            Actor actor;
            if(Pankapu.Helper.ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor))
            {
                if(actor == Player.Singleton)
                {
                    m_waitForInput = true;
                    m_waitForRelease = PlayerPreferences.GameInput.Move.Y > 0.5f;
                }
            }
        }

        /// <summary>
        /// Leaving disarms the door, but a cutscene already started keeps running.
        /// </summary>
        private void OnTriggerExit2D(Collider2D collider)
        {
            if(triggerExitEnabled == false)
            {
                return;
            }

            Actor actor;
            if(Pankapu.Helper.ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor))
            {
                if(actor == Player.Singleton)
                {
                    m_waitForInput = false;
                }
            }
        }
        #endregion
        #region Definition - public : Properties and accessors   //=======
		
        public Door TargetDoor;
        public Checkpoint Checkpoint;
        #endregion
        #region Definition - public,serialized : Inspector variables  //=
        
        public bool StartLocked = true;
        public bool IsLocked
        {
            get
            {
                return m_isLocked;
            }

            set
            {
                // Equal assignments return early, so handlers see only real changes.
                if(m_isLocked == value)
                {
                    return;
                }

                m_isLocked = value;
                if(IsLockedChanged != null)
                {
                    IsLockedChanged(this, m_eventArgs);
                }
            }
        }
        #endregion
        #region Members    //======================================
        
        private bool m_waitForInput;
        private bool m_waitForRelease;
        private bool m_isLocked;
        /// <summary>
        /// Created once per door and reused for every warp.
        /// </summary>
        private CutSceneAction m_cutScene = new CutSceneAction();

        private System.EventArgs m_eventArgs = new System.EventArgs();
        #endregion
    }
}
