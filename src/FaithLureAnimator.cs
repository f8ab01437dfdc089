/*
 * Animates the lure: it picks the skin and shadow tint from the equipped Faith nebula, plays the
 * teleport-in and teleport-out effects, and draws the curved link to the player. The spawn and
 * despawn effects call the actor's EndSpawn and EndDespawn from their animation events, so
 * FaithLure leaves those states only when an effect signals it. On despawn, the animator also
 * stores a teleport snapshot on the FaithLure and detaches the link effect. initializeVars
 * reattaches the link at its saved local position on the next spawn.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Spine;
using Spine.Unity;
using FMODUnity;

namespace Pankapu
{
    public class FaithLureAnimator : GravityActorAnimator
    {
        #region [Variables]
        /// <summary>
        /// Indexed by the nebula group's integer value, as ShadowColors is. Every group value must
        /// be a valid index into both arrays.
        /// </summary>
        public static string[] SkinNames = new string[] { "Level_01", "Suwata", "Inyan", "Gehod", "Itopia" };

        public SkeletonAnimation Body;
        private Vector3 m_linkFxInitialPosition;
        public BezierCurveParticle LinkFX;
        public SkeletonAnimation SpawnFX;

        public const string SPAWN_ID_TELEPORT = "Teleport";
        public const string DESPAWN_ID_TELEPORT = "Teleport";
        public AnimatorController DespawnFX;

        public SpriteRenderer Shadow;
        public Color[] ShadowColors;

        public Transform PlayerLinkPosition;

        [Header("Sounds")]
        public StudioEventEmitter TeleportInEmitter;
        public StudioEventEmitter TeleportOutEmitter;

        private FaithLure m_actor;
        #endregion

        protected override void Awake()
        {
            base.Awake();

            // Saved once, because despawn reparents the link to the scene root and initializeVars
            // needs this value to put it back.
            m_linkFxInitialPosition = LinkFX.transform.localPosition;

            m_actor = Actor as FaithLure;

            Skeleton = Body;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Body = null;
            LinkFX = null;
            SpawnFX = null;
            DespawnFX = null;
            Shadow = null;
            ShadowColors = null;
            PlayerLinkPosition = null;
            TeleportInEmitter = null;
            TeleportOutEmitter = null;

            m_actor = null;
        }

        protected override void initializeVars()
        {
            LinkFX.CachedTransform.SetParent(CachedTransform);
            LinkFX.CachedTransform.localPosition = m_linkFxInitialPosition;
            LinkFX.enabled = true;

            NebulaData nebula = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(Pankapu.EAegisType.Faith));
            NebulaData.ENabulaGroup group = nebula ? nebula.Group : NebulaData.ENabulaGroup.Undefined;

            // The same group lookup as FaithLure.Initialize, repeated here so the skin and shadow
            // match the equipped nebula.
            Body.skeleton.SetSkin(SkinNames[(int)group]);

            Shadow.color = ShadowColors[(int)group];
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            if (e.SpawnID.Equals(SPAWN_ID_TELEPORT))
            {
                TeleportInEmitter.Play();

                // The body stays hidden until the spawn effect raises its first Spine event; the
                // tint starts at the same moment.
                Skeleton.GetComponent<Renderer>().enabled = false;
                TweenTint(Color.white, new Color(1, 1, 1, 0), 1);

                SpawnFX.gameObject.SetActive(true);
                SpawnFX.state.SetAnimation(0, "Spawn", false);
                // Each handler unsubscribes itself on its first call.
                SpawnFX.state.Event += onSpawnFxEvent;
                SpawnFX.state.Complete += onSpawnFxCompleteEventHandler;
                SpawnFX.Update(0); // force the update to set the skeleton into proper pose
            }
        }

        private void onSpawnFxEvent(TrackEntry trackEntry, Spine.Event e)
        {
            SpawnFX.state.Event -= onSpawnFxEvent;

            // The first event of the Spawn animation reveals the body and ends the actor's spawn.
            // The effect object keeps playing until Complete hides it.
            Skeleton.GetComponent<Renderer>().enabled = true;

            Actor.EndSpawn();
        }

        private void onSpawnFxCompleteEventHandler(TrackEntry trackEntry)
        {
            SpawnFX.state.Complete -= onSpawnFxCompleteEventHandler;
            SpawnFX.gameObject.SetActive(false);
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            // Death and Teleport despawns share the teleport-out effect; other ids get only the
            // base behaviour.
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH) || e.DespawnID.Equals(DESPAWN_ID_TELEPORT))
            {
                TeleportOutEmitter.Play();

                TweenTint(new Color(1, 1, 1, 0), Color.white, 0.2f, Helper.Math.EEasingType.Linear, 1f);

                // The actor stays despawning until DespawnFX raises an event, whose handler calls
                // EndDespawn.
                DespawnFX.OnEvent += onDespawnEvent;
                DespawnFX.gameObject.SetActive(true);

                // Detaching while keeping the world position leaves the link in place in the
                // world; initializeVars reparents it.
                LinkFX.CachedTransform.SetParent(null, true);
                LinkFX.enabled = false;

                CircleCollider2D circleCollider = null;
                Transform circleTransform = null;

                // Captures the lure's position and ground, plus the circle collider and transform
                // for Circle gravity only. FaithLure's teleport accessors then return these values
                // instead of live ones.
                GravityActorMovementBehaviour b = m_actor.Behaviour as GravityActorMovementBehaviour;
                if (b && b.GravityBehaviourSelector.SelectedBehaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle)
                {
                    CircleGravityBehaviour gravity = b.GravityBehaviourSelector.SelectedBehaviour as CircleGravityBehaviour;
                    circleCollider = gravity.CircleCollider;
                    circleTransform = gravity.CircleColliderTransform;
                }

                m_actor.SetTeleportInfo(Actor.Position, Actor.Ground, circleCollider, circleTransform);
            }
        }

        private void onDespawnEvent(AnimatorController sender, AnimatorController.AnimatorEvent e)
        {
            DespawnFX.OnEvent -= onDespawnEvent;

            Actor.EndDespawn();
        }

        public override void Run()
        {
            base.Run();

            if (Actor.IsInGame || Actor.IsSpawning)
            {
                // The Bezier control point sits at the player link's x and the lure's y, and the
                // target is the player link itself. Both points are converted into LinkFX's local
                // space.
                LinkFX.ControlPosition = LinkFX.CachedTransform.InverseTransformPoint(new Vector3(PlayerLinkPosition.position.x, Position.y));
                LinkFX.TargetPosition = LinkFX.CachedTransform.InverseTransformPoint(PlayerLinkPosition.position);
            }
        }
    }
}
