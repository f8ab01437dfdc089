/*
 * Drives the character's visuals from dispatcher events and the owning SpaceChii's state. The skin
 * and the reactor trail colour follow the current aegis. Reactor bones tilt with vertical speed,
 * and shoot FX come from a small pool. Spawn and death each run a chain, animation then FX then
 * Actor.EndSpawn or Actor.EndDespawn, which hands control back to the actor's own spawn and
 * despawn handlers.
 */
using UnityEngine;

using static Pankapu.Helper.Math;

using Spine;

namespace Pankapu
{
    public class SpaceChiiAnimator : ActorAnimator
    {
        public FlyingActorBehaviour Behaviour;

        public const string SPAWN_ANIMATION = "OK_spawn";

        [Header("FXs")]
        public GameObject ActionPointsNeededFX;
        public GameObject BraverySwitchFX;
        public GameObject FaithSwitchFX;
        public SpawnFX SpawnFX;
        public GameObjectSequencer DeathFX;

        const string REACTOR_FRONT = "REACTOR FRONT";
        const string REACTOR_BACK = "REACTOR BACK";
        /// <summary>
        /// Found at each spawn; Run leaves the reactor bones alone until both have been found.
        /// </summary>
        Bone m_reactorFront;
        Bone m_reactorBack;
        public float MaxAngleSpeedFactor = 1.0f;
        public float MaxAngle = 30.0f;
        public float AngleDampingFactor = 5.0f;

        [Header("Reactor Trail")]
        public TrailRenderer ReactorTrailRenderer;
        public Color BraveryTrailColor;
        public Color FaithTrailColor;

        public Transform[] ShootFxPositions;
        public SpaceChiiShootFX ShootFxPrefab;
        private SpaceChii m_target;
        private MonoBehaviourPool<SpaceChiiShootFX> m_shootFxPool;

        private const string m_shootFX = "OK_attack";

        public const string BraverySkin = "Red";
        public const string FaithSkin = "Blue";

        protected override void Awake()
        {
            base.Awake();

            m_target = Actor as SpaceChii;

            Skeleton = Skeletons[0];

            // Pool seeded with 3 shoot FX, which are reused for normal and special shots.
            m_shootFxPool = new MonoBehaviourPool<SpaceChiiShootFX>(ShootFxPrefab, 3);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Behaviour = null;

            ActionPointsNeededFX = null;
            BraverySwitchFX = null;
            FaithSwitchFX = null;

            SpawnFX = null;

            DeathFX = null;

            ReactorTrailRenderer = null;

            ShootFxPositions = null;
            ShootFxPrefab = null;
            m_target = null;

            if (m_shootFxPool != null)
            {
                m_shootFxPool.Destroy();
                m_shootFxPool = null;
            }

            m_reactorBack = null;
            m_reactorFront = null;
        }

        protected override void initializeVars()
        {

        }

        /// <summary>
        /// The bones and skin are refreshed at every spawn. For a Respawn, the mesh stays hidden
        /// until SpawnFX raises DisplayPankapu, and spawning ends when SpawnFX raises FXEnd.
        /// </summary>
        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            m_reactorBack = Skeleton.Skeleton.FindBone(REACTOR_BACK);
            m_reactorFront = Skeleton.Skeleton.FindBone(REACTOR_FRONT);

            updateSkin();

            if (e.SpawnID == "Respawn")
            {
                Skeleton.GetComponent<MeshRenderer>().enabled = false;
                SpawnFX.DisplayPankapu += onSpawnFXDisplayPankapu;
                SpawnFX.FXEnd += onSpawnFXDisabledEventHandler;
                SpawnFX.gameObject.SetActive(true);
            }
        }

        protected override void endSpawnImpl(SpawnEndEvent e)
        {
            base.endSpawnImpl(e);

            ReactorTrailRenderer.enabled = true;
        }

        private void onSpawnFXDisplayPankapu(object sender, System.EventArgs e)
        {
            Skeleton.GetComponent<MeshRenderer>().enabled = true;
        }

        private void onSpawnFXDisabledEventHandler(object sender, System.EventArgs e)
        {
            // Unsubscribes before ending the spawn, so a later replay of SpawnFX does not end a
            // spawn twice.
            SpawnFX.FXEnd -= onSpawnFXDisabledEventHandler;
            Actor.EndSpawn();
        }

        /// <summary>
        /// A death despawn tints and plays DEATH once. When it ends, onAnimationEndEventHandler
        /// starts the death FX, which finally calls EndDespawn.
        /// </summary>
        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                TweenTint(Skeleton.Tint, Color.white, 0.1f, EEasingType.Linear, 0.5f, false, EEasingType.Linear);

                PlayAnimation(DEATH, false, 0.0f);
            }
        }

        private void playDeathFX()
        {
            DeathFX.LastItemActivated += onDeathFxLastItemActivatedEventHandler;
            DeathFX.End += onDeathFxEndEventHandler;
            DeathFX.gameObject.SetActive(true);
        }

        /// <summary>
        /// The mesh is hidden when the FX sequence reaches its last item, so the sprite disappears
        /// under the effect instead of at the end.
        /// </summary>
        private void onDeathFxLastItemActivatedEventHandler(object sender, System.EventArgs e)
        {
            DeathFX.LastItemActivated -= onDeathFxLastItemActivatedEventHandler;
            Skeleton.GetComponent<MeshRenderer>().enabled = false;
        }

        private void onDeathFxEndEventHandler(object sender, System.EventArgs e)
        {
            DeathFX.End -= onDeathFxEndEventHandler;
            Actor.EndDespawn();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Display, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Display, onAegisChangeApplyEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Display, onFeatureChangeCancelledEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Display, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Display, onAegisChangeApplyEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Display, onFeatureChangeCancelledEventHandler);
        }

        /// <summary>
        /// Eases both reactor bones toward an angle set by vertical speed. For example, y 0.5 with
        /// MaxAngleSpeedFactor 1 and MaxAngle 30 gives 15 degrees. With a damping of 5 at a 0.016
        /// frame, each frame covers 8% of the remaining gap.
        /// </summary>
        public override void Run()
        {
            base.Run();

            if (m_reactorFront != null && m_reactorBack != null)
            {
                float angle = (Behaviour.SpeedFactor.y / MaxAngleSpeedFactor) * MaxAngle;
                m_reactorBack.Rotation = Mathf.LerpAngle(m_reactorBack.Rotation, angle, Time.deltaTime * AngleDampingFactor);
                m_reactorFront.Rotation = Mathf.LerpAngle(m_reactorFront.Rotation, angle, Time.deltaTime * AngleDampingFactor);
            }
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            PlayAnimation(IdleAnimation);
        }

        private void onAegisChangeStartEventHandler(PankapuEventArgs args)
        {
            AegisChangeStartEvent eventData = (AegisChangeStartEvent)args.Event;
            if (eventData.Target == Actor)
            {
                // Any target aegis other than Faith shows the Bravery FX.
                if (eventData.AegisType == EAegisType.Faith)
                {
                    FaithSwitchFX.SetActive(true);
                }
                else
                {
                    BraverySwitchFX.SetActive(true);
                }
            }
        }

        private void onAegisChangeApplyEventHandler(PankapuEventArgs args)
        {
            AegisChangeApplyEvent eventData = (AegisChangeApplyEvent)args.Event;
            if (eventData.Target == Actor)
            {
                updateSkin();
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent eventData = (AttackStartEvent)args.Event;

            // A special attack fans 8 FX out at 0, 45, ... 315 degrees, one at each of the first 8
            // ShootFxPositions, so that array needs at least 8 entries. Ordinary projectiles from
            // this actor get a single unrotated FX at position 0.
            if (eventData.Weapon == m_target.SpecialWeapon)
            {
                for (int i = 0; i < 8; i++)
                {
                    float angle = Mathf.Lerp(0.0f, 360.0f, i / 8.0f);
                    SpaceChiiShootFX shootFx = m_shootFxPool.GetObject();
                    shootFx.Skin = m_target.CurrentAegisType == EAegisType.Bravery ? BraverySkin : FaithSkin;
                    shootFx.transform.position = ShootFxPositions[i].position;
                    shootFx.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
                    shootFx.gameObject.SetActive(true);
                }
            }
            else if (eventData.Weapon.Owner == Actor && eventData.Weapon.IsProjectile)
            {
                SpaceChiiProjectile projectile = eventData.Weapon as SpaceChiiProjectile;
                if (!projectile.SpecialProjectile)
                {
                    SpaceChiiShootFX shootFx = m_shootFxPool.GetObject();
                    shootFx.Skin = m_target.CurrentAegisType == EAegisType.Bravery ? BraverySkin : FaithSkin;
                    shootFx.transform.position = ShootFxPositions[0].position;
                    shootFx.transform.eulerAngles = Vector3.zero;
                    shootFx.gameObject.SetActive(true);
                }
            }
        }

        private void onFeatureChangeCancelledEventHandler(PankapuEventArgs args)
        {
            FeatureChangeCancelledEvent eventData = (FeatureChangeCancelledEvent)args.Event;

            if (Actor.Equals(eventData.Target) && eventData.Feature == EFeatureType.ActionPoints)
            {
                // Deactivating before activating restarts the FX even when it is still showing
                // from an earlier refusal.
                ActionPointsNeededFX.SetActive(false);
                ActionPointsNeededFX.SetActive(true);
            }
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string animationName = trackEntry.Animation.Name;

            // A spawn that uses the spawn animation rather than the Respawn FX ends here.
            if (animationName == SPAWN_ANIMATION)
            {
                Actor.EndSpawn();
            }
            else if (animationName == DEATH)
            {
                playDeathFX();
            }
        }

        /// <summary>
        /// The trail fades from the aegis colour to the same colour at zero alpha. After the skin
        /// is set, the current track-0 animation is set again at its saved TrackTime, so it is
        /// re-applied with the new skin without jumping in playback.
        /// </summary>
        private void updateSkin()
        {
            ReactorTrailRenderer.startColor = m_target.CurrentAegisType == EAegisType.Bravery ? BraveryTrailColor : FaithTrailColor;
            ReactorTrailRenderer.endColor = new Color(ReactorTrailRenderer.startColor.r, ReactorTrailRenderer.startColor.g, ReactorTrailRenderer.startColor.b, 0.0f);
            Skeleton.skeleton.SetSkin(m_target.CurrentAegisType == EAegisType.Bravery ? BraverySkin : FaithSkin);
            TrackEntry currentTrack = Skeleton.state.GetCurrent(0);
            if (currentTrack != null)
            {
                float trackTime = currentTrack.TrackTime;
                TrackEntry nextTrack = Skeleton.state.SetAnimation(0, currentTrack.Animation.Name, currentTrack.Loop);
                nextTrack.TrackTime = trackTime;
            }
        }
    }
}
