/*
 * Animates a Steamloat. Each LateRun, once spawning has started, it scrolls the sphere textures,
 * chooses between run and idle from horizontal velocity, tilts the body container with the
 * controller's vertical direction and keeps the detached spheres on the actor. Background smoke
 * and spheres appear at once, or for an invoked spawn when the spawn effect reveals the body.
 * Electric particles play from spawn end until any despawn starts. A death despawn hides the smoke
 * and spheres, shows DeathFX and blocks other animations until the death animation ends and the
 * despawn is completed.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Pankapu
{
    public class SteamloatAnimator
        : DizzyActorAnimator
    {
        /// <summary>
        /// A renderer whose main texture offset scrolls by TextureOffsetSpeed units per second,
        /// paused while the actor is freezing.
        /// </summary>
        [Serializable]
        public class SphereInfo
        {
            public Renderer Sphere;
            public Vector2  TextureOffsetSpeed  = Vector2.one;
        }


        #region Editor Members

        public SteamloatController Controller;
        public FlyingActorBehaviour Behaviour;

        [FormerlySerializedAs("LethalZoneFX")]
        public ParticleSystemController EletricParticles;
        public GameObject BackgroundSmoke;

        public Transform    BodyContainer;
        public float        BodyContainerVerticalOffset = 1f;
        public float        DirectionClamp              = 0.5f;

        
        public GameObject DeathFX;
        [Header("SpawnFX")]
        public Transform SpawnFxPosition;
        public Vector3 SpawnFxScale = Vector3.one;
        
        [Header("Sphere")]
        public Transform SpheresTransform;
        public SphereInfo[] Spheres;

        #endregion

        #region Private Members

        /// <summary>
        /// m_actorIsMovingSetted makes the first assignment count as a change even when it matches
        /// the default false.
        /// </summary>
        private bool    m_actorIsMovingSetted;
        private bool    m_actorIsMoving;

        private EnemySpawnFx    m_spawnFx;

        private Vector3 m_bodyContainerStartPosition;
        #endregion

        #region Properties
        public bool ActorIsMoving
        {
            get
            {
                return m_actorIsMoving;
            }
            set
            {
                // Only a change, or the first write, requests a new animation, so setting the same
                // value every frame does not restart run or idle.
                bool changed = value != m_actorIsMoving || !m_actorIsMovingSetted;

                m_actorIsMoving = value;
                m_actorIsMovingSetted = true;

                if (changed)
                {
                    NeedAppropriateAnimation = true;
                }
            }
        }
        #endregion

        #region Methods
        protected override void Awake()
        {
            // Skeleton and the body's rest position are set before base.Awake runs.
            Skeleton = Skeletons[0] as Spine.Unity.SkeletonAnimation;

            m_bodyContainerStartPosition = BodyContainer.localPosition;

            // The spheres are detached while keeping their world position, so they no longer
            // follow the actor's transform; LateRun places them at Position each frame.
            SpheresTransform.SetParent(null, true);

            base.Awake();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Controller = null;
            Behaviour = null;
            EletricParticles = null;
            BackgroundSmoke = null;
            BodyContainer = null;
            DeathFX = null;
            
            SpawnFxPosition = null;
            m_spawnFx       = null;

            SpheresTransform = null;
            Spheres = null;
        }
        protected override void initializeVars()
        {
        }
        public override void LateRun()
        {            
            if (Actor.HasSpawned || Actor.IsSpawning)
            {
                if (!Actor.IsFreezing)
                {
                    for (int i = 0; i < Spheres.Length; ++i)
                    {
                        Spheres[i].Sphere.material.mainTextureOffset += Spheres[i].TextureOffsetSpeed * Time.deltaTime;
                    }
                }

                // Moving needs either overridden movement or a moving actor, together with more
                // than 0.01 of horizontal velocity.
                ActorIsMoving = (Behaviour.OverrideMovement || MovableActor.IsMoving) && Mathf.Abs(Behaviour.Velocity.x) > 0.01f;

                // The vertical offset is direction y divided by DirectionClamp, clamped to [-1,
                // 1], times BodyContainerVerticalOffset: with the defaults, y = 0.25 gives 0.5 and
                // y = 0.8 gives 1.6, clamped to 1.
                BodyContainer.localPosition = new Vector3(m_bodyContainerStartPosition.x, Mathf.Clamp(Controller.Direction.y / DirectionClamp, -1f, 1f) * BodyContainerVerticalOffset, m_bodyContainerStartPosition.z);
                
                SpheresTransform.position = Position;
            }

            base.LateRun();
        }
        protected override void PlayAppropriateAnimationImpl()
        {            
            if (ActorIsMoving)
            {
                PlayAnimation(RUN, Loop: false);
            }
            else
            {
                PlayAnimation(IdleAnimation, Loop: false);
            }
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Invoked spawns keep the body, smoke and spheres hidden until the spawn effect raises
            // DisplayBody.
            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                Skeleton.GetComponent<MeshRenderer>().enabled = false;

                m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
                m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;

                m_spawnFx.gameObject.SetActive(true);
            }
            else
            {
                BackgroundSmoke.SetActive(true);
                SpheresTransform.gameObject.SetActive(true);
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, EventArgs e)
        {
            // Detaching and clearing the reference makes the reveal run once per effect before
            // EndSpawn completes the spawn.
            m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
            m_spawnFx = null;

            Skeleton.GetComponent<MeshRenderer>().enabled = true;

            BackgroundSmoke.SetActive(true);
            SpheresTransform.gameObject.SetActive(true);


            Actor.EndSpawn();
        }

        protected override void endSpawnImpl(SpawnEndEvent e)
        {
            base.endSpawnImpl(e);

            EletricParticles.Play();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                ++BlockingAnimationCount;

                PlayAnimation(DEATH, Loop: false);

                BackgroundSmoke.SetActive(false);
                SpheresTransform.gameObject.SetActive(false);
                DeathFX.SetActive(true);
            }

            // Particles stop for every despawn, not only death.
            EletricParticles.Stop();
        }
        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            switch(trackEntry.Animation.Name)
            {
                case DEATH:
                    // Releases the block taken in despawnStartImpl before completing the despawn.
                    --BlockingAnimationCount;

                    Actor.EndDespawn();
                    break;
            }
        }
        #endregion
    }
}
