/*
 * Animates a Worm that travels underground and surfaces. While hidden, it lays pooled sand sprites
 * along its horizontal path, one per WormSandSpace of travel. It plays OK_despawn or OK_spawn
 * whenever the Worm's HidedInGround changes. Spawn, despawn, attack and death raise
 * BlockingAnimationCount; spawn, despawn and attack endings lower it. A 'sand' Spine event
 * detaches the skeleton's transform from the worm, and surfacing reattaches it with its cached
 * local position and scale. IsPlayingSpawn also pauses the sand trail.
 */
namespace Pankapu
{
    public class WormAnimator : DizzyActorAnimator
    {
        // Constants
        private const string DESPAWN = "OK_despawn";
        private const string SPAWN = "OK_spawn";
        public const string SAND_EVENT = "sand";

        // Inspector Vars
        public float WormSandSpace = 1.0f;
        public float WormSandOffset = 0.1f;
        public WormSand WormSand;

        [UnityEngine.Header("SpawnFX")]
        public UnityEngine.Transform SpawnFxPosition;
        public UnityEngine.Vector3 SpawnFxScale = UnityEngine.Vector3.one;

        // Properties
        public bool IsPlayingSpawn { get; private set; }
        public bool IsPlayingDespawn { get; private set; }

        // Private Vars
        private EnemySpawnFx m_spawnFx;
        private Worm m_actor;
        private MonoBehaviourPool<WormSand> m_wormSandPool;
        
        /// <summary>
        /// Where the last sand sprite was laid, or where the trail was last reset. The trail moves
        /// from here in fixed WormSandSpace steps, so it trails the worm by less than one step.
        /// </summary>
        private UnityEngine.Vector3 m_previousPosition;
        
        private UnityEngine.Transform m_skeletonTransform;
        /// <summary>
        /// The skeleton's original local placement, restored when it is reparented on surfacing
        /// after a 'sand' event detached it.
        /// </summary>
        private UnityEngine.Vector3 m_skeletonInitialLocalPosition;
        private UnityEngine.Vector3 m_skeletonInitialLocalScale;

        // Init methods
        protected override void Awake()
        {
            base.Awake();

            this.m_actor = this.Actor as Worm;
            this.m_actor.HidedInGroundChanged += new System.EventHandler(this.onHidedInGroundChangedEventHandler);

            // The WormSand from the inspector serves as the pool's template, and is then
            // deactivated so it is not shown itself.
            this.m_wormSandPool = new MonoBehaviourPool<WormSand>(this.WormSand, 1, true, null);
            this.WormSand.gameObject.SetActive(false);

            // Takes the first entry of Skeletons. Its transform and initial local placement are
            // cached before anything can detach it.
            this.Skeleton = this.Skeletons[0];
            this.m_skeletonTransform = this.Skeleton.GetComponent<UnityEngine.Transform>();
            this.m_skeletonInitialLocalPosition = this.m_skeletonTransform.localPosition;
            this.m_skeletonInitialLocalScale = this.m_skeletonTransform.localScale;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.WormSand       = null;
            this.SpawnFxPosition = null;
            this.m_spawnFx      = null;

            this.m_actor = null;
            // The null check covers the case where the pool was never created.
            if(this.m_wormSandPool != null)
            {
                this.m_wormSandPool.Destroy();
                this.m_wormSandPool = null;
            }
            this.m_skeletonTransform = null;
        }
        protected override void initializeVars() { }
               
        // Events Handling
        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(
                EEventType.AttackStart,
                EventDispatcher.EPriority.Display,
                this.onAttackStartEventHandler
            );

            EventDispatcher.Singleton.addEventHandler(
                EEventType.AttackEnd,
                EventDispatcher.EPriority.Display,
                this.onAttackEndEventHandler
            );
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.AttackStart,
                EventDispatcher.EPriority.Display,
                this.onAttackStartEventHandler
            );

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.AttackEnd,
                EventDispatcher.EPriority.Display,
                this.onAttackEndEventHandler
            );
        }

        // Gameplay Methods
        public override void Run()
        {
            base.Run();

            // Example trace: with WormSandSpace 1, a previous x of 0 and the worm now at x 2.7,
            // floor(2.7/1) gives 2 sprites, at x 1 and x 2. m_previousPosition ends at 2, so the
            // leftover 0.7 carries into the next frame. Moving left, Sign(deltaX) is -1 and the
            // steps go the other way.
            if (this.m_actor.HidedInGround && !IsPlayingSpawn)
            {
                float deltaX = this.Position.x - this.m_previousPosition.x;
                float deltaXAbsolute = UnityEngine.Mathf.Abs(deltaX);
                int sandPoolCount = UnityEngine.Mathf.FloorToInt(deltaXAbsolute / this.WormSandSpace);

                if (sandPoolCount > 0)
                {
                    for (int i = 0; i < sandPoolCount; i++)
                    {
                        this.m_previousPosition = this.m_previousPosition + new UnityEngine.Vector3(this.WormSandSpace * UnityEngine.Mathf.Sign(deltaX), 0.0f);
                        // The random vertical offset lies in [-WormSandOffset, WormSandOffset] and
                        // applies only to the sprite, never to m_previousPosition.
                        this.generateSand(this.m_previousPosition + UnityEngine.Vector3.up * UnityEngine.Random.Range(-this.WormSandOffset, this.WormSandOffset), deltaX > 0.0f);
                    }
                }
            }
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            this.PlayAnimation(this.IdleAnimation);
        }
        
        // Sand Methods
        private void generateSand(UnityEngine.Vector3 position, bool lookingToTheRight)
        {
            WormSand wormSand = this.m_wormSandPool.GetObject();
            wormSand.gameObject.SetActive(true);

            wormSand.Position = position;
            // Sprites[0] is used for rightward travel and Sprites[1] for leftward, so Sprites
            // needs at least two entries.
            wormSand.Renderer.sprite = wormSand.Sprites[lookingToTheRight ? 0 : 1];
        }

        // Spawn
        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                // Setting IsPlayingSpawn stops Run from laying sand until the spawn effect
                // finishes.
                this.IsPlayingSpawn = true;

                UnityEngine.MeshRenderer spiderMeshRenderer = this.Skeleton.GetComponent<UnityEngine.MeshRenderer>();
                spiderMeshRenderer.enabled = false;

                this.m_spawnFx = EnemySpawnFxManager.Singleton.Display(this.SpawnFxPosition.position, this.SpawnFxScale, this.Actor);
                this.m_spawnFx.DisplayBody += new System.EventHandler(onSpawnFxDisplayBodyEventHandler);
                
                this.m_spawnFx.gameObject.SetActive(true);
            }
            else
            {
                // Other spawns show the skeleton only when the worm is above ground, and start the
                // sand trail from the current position.
                this.Skeleton.gameObject.SetActive(!this.m_actor.HidedInGround);
                this.m_previousPosition = this.Position;
            }
        }
        private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
        {
            this.m_spawnFx.DisplayBody -= new System.EventHandler(onSpawnFxDisplayBodyEventHandler);
            this.m_spawnFx = null;

            UnityEngine.MeshRenderer spiderMeshRenderer = this.Skeleton.GetComponent<UnityEngine.MeshRenderer>();
            spiderMeshRenderer.enabled = true;
            // Once the effect reveals the body, skeleton visibility follows the hide state and the
            // trail is reset here. One sand sprite marks the spawn point before EndSpawn.
            this.Skeleton.gameObject.SetActive(!this.m_actor.HidedInGround);
            
            this.m_previousPosition = this.Position;

            this.IsPlayingSpawn = false;
            this.generateSand(this.Position, this.LookingToTheRight);

            this.Actor.EndSpawn();
        }

        // Death
        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            // As in the other animators, only death despawns play an animation, and the count
            // raised here is not lowered in this class.
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                this.BlockingAnimationCount++;
                this.PlayAnimation(DEATH);
            }
        }
        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            if(e.Weapon.Owner == this.Actor)
            {
                // Only the Display case is handled, which is the priority this handler is
                // registered with.
                switch(args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                        this.BlockingAnimationCount++;
                        this.PlayBaseAttack(e.AttackId, e.Combo, false);
                        break;
                }
            }
        }
        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;

            if (e.Weapon.Owner == this.Actor)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                        // Attack end turns the body hit colliders back on, since the
                        // 'colliderActive' animation event may have turned them off.
                        this.Actor.BodyHitCollidersActive = true;
                        this.BlockingAnimationCount--;
                        break;
                }
            }
        }

        // Hide in Ground
        private void onHidedInGroundChangedEventHandler(object sender, System.EventArgs e)
        {
            if(this.m_actor.HidedInGround)
            {
                // Going under plays OK_despawn and resets the trail origin. The skeleton is hidden
                // only when that animation ends.
                this.BlockingAnimationCount++;
                this.PlayAnimation(DESPAWN);
                this.IsPlayingDespawn = true;

                this.m_previousPosition = this.Position;
            }
            else
            {
                // Surfacing shows the skeleton and plays OK_spawn. It then reattaches the skeleton
                // transform with its cached local placement, undoing any detach by a 'sand' event.
                this.Skeleton.gameObject.SetActive(true);

                this.BlockingAnimationCount++;
                this.PlayAnimation(SPAWN);
                this.m_skeletonTransform.SetParent(this.CachedTransform);
                this.m_skeletonTransform.localPosition = this.m_skeletonInitialLocalPosition;
                this.m_skeletonTransform.localScale = this.m_skeletonInitialLocalScale;

                this.IsPlayingSpawn = true;
            }
        }
        
        // Animation Methods
        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if(e.Data.Name == WormAnimator.SAND_EVENT)
            {
                // The skeleton keeps its world position once detached, so it stays in place while
                // the worm moves. Event names are used as they stand: 'colliderActive' switches
                // body hit colliders off and 'colliderInactive' switches them on.
                this.m_skeletonTransform.SetParent(null, true);
                this.generateSand(this.Position, this.LookingToTheRight);
            }
            else if (e.Data.Name == "colliderActive")
                this.Actor.BodyHitCollidersActive = false;
            else if (e.Data.Name == "colliderInactive")
                this.Actor.BodyHitCollidersActive = true;
        }

        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string name = trackEntry.Animation.name;
 
            // Spawn and despawn endings lower the count raised in
            // onHidedInGroundChangedEventHandler. Because the branches are exclusive, a running
            // attack is closed by id only when the finished animation is not spawn, despawn or
            // death.
            if (name == WormAnimator.SPAWN)
            {
                this.BlockingAnimationCount--;
                this.IsPlayingSpawn = false;
            }
            else if (name == WormAnimator.DESPAWN)
            {
                this.BlockingAnimationCount--;
                this.Skeleton.gameObject.SetActive(false);
                this.IsPlayingDespawn = false;
            }
            else if (name == DEATH)
                this.Actor.EndDespawn();
            else if (this.m_actor.Weapon.IsAttacking)
                this.m_actor.Weapon.EndAttackById(this.GetBaseAttackId(false));
        }
    }
}
