/*
 * Drives the Spine animations of a Soush enemy from dispatcher events: attacks, blocks, blocked
 * hits, spawn and death. Matching attack and block starts raise BlockingAnimationCount, and their
 * end events lower it again. When no other animation is chosen, PlayAppropriateAnimationImpl picks
 * the block loop or idle from Soush.IsBlocking. An invoked spawn hides the body mesh until the
 * spawn effect raises DisplayBody, which shows the mesh and ends the spawn. On every animation
 * end, a finished death animation ends the despawn, and an attack still running on the weapon is
 * closed using the stored base attack id.
 */
namespace Pankapu
{
    public class SoushAnimator : DizzyActorAnimator
    {
        // Constants
        public const string BLOCK_START_ANIMATION = "OK_block_start";
        public const string BLOCK_LOOP_ANIMATION = "OK_block_loop";
        public const string BLOCK_HIT_ANIMATION = "OK_block_hit";
        public const string ATTACK_ANIMATION = "OK_attack";

        // Public Vars
        public Spine.Unity.SkeletonAnimation Body;

        [UnityEngine.Header("SpawnFX")]
        public UnityEngine.Transform SpawnFxPosition;
        public UnityEngine.Vector3 SpawnFxScale = UnityEngine.Vector3.one;

        // Properties
        public Soush Soush { get; protected set; }

        // Private Vars
        private EnemySpawnFx m_spawnFx;

        // Init methods
        protected override void initializeVars() { }
        protected override void Awake()
        {
            this.Skeleton = this.Body;

            base.Awake();
            // The 'as' cast leaves Soush null when the actor is of another type; every handler
            // below reads Soush.
            this.Soush    = this.Actor as Soush;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.Body        = null;
            this.Soush       = null;
            this.SpawnFxPosition = null;
            this.m_spawnFx   = null;
        }

        // Logic
        protected override void PlayAppropriateAnimationImpl()
        {
            // The fallback keeps a Soush that is still blocking in the looping block pose instead
            // of returning to idle.
            if (this.Soush.IsBlocking)
                this.PlayAnimation(BLOCK_LOOP_ANIMATION);
            else
                this.PlayAnimation(this.IdleAnimation);
        }

        // Events Handling
        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Each handler checks that the event concerns this Soush, by its weapon or its actor,
            // before acting.
            EventDispatcher.Singleton.addEventHandler(
                EEventType.AttackStart,
                EventDispatcher.EPriority.Display,
                this.OnAttackStartEventHandler
            );

            EventDispatcher.Singleton.addEventHandler(
                EEventType.AttackEnd,
                EventDispatcher.EPriority.Display,
                this.OnAttackEndEventHandler
            );

            EventDispatcher.Singleton.addEventHandler(
                EEventType.BlockStart,
                EventDispatcher.EPriority.Display,
                this.OnBlockStartEventHandler
            );

            EventDispatcher.Singleton.addEventHandler(
                EEventType.BlockEnd,
                EventDispatcher.EPriority.Display,
                this.OnBlockEndEventHandler
            );

            EventDispatcher.Singleton.addEventHandler(
                EEventType.WeaponHit,
                EventDispatcher.EPriority.Display,
                this.OnWeaponHitEventHandler
            );
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            // Each removal repeats the event type, priority and method used for its registration
            // in OnEnable.
            EventDispatcher.Singleton.removeEventHandler(
                EEventType.AttackStart,
                EventDispatcher.EPriority.Display,
                this.OnAttackStartEventHandler
            );

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.AttackEnd,
                EventDispatcher.EPriority.Display,
                this.OnAttackEndEventHandler
            );

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.BlockStart,
                EventDispatcher.EPriority.Display,
                this.OnBlockStartEventHandler
            );

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.BlockEnd,
                EventDispatcher.EPriority.Display,
                this.OnBlockEndEventHandler
            );

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.WeaponHit,
                EventDispatcher.EPriority.Display,
                this.OnWeaponHitEventHandler
            );
        }
        
        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            // Only the Soush's own weapon counts. The count goes up once per matching start and
            // OnAttackEndEventHandler lowers it once per matching end, so the two stay paired. The
            // attack id is saved with SetBaseAttackId(false, ...) so onAnimationEndEventHandler
            // can end this attack by id.
            if (e.Weapon == this.Soush.Weapon)
            {
                this.BlockingAnimationCount++;
                this.PlayAnimation(ATTACK_ANIMATION);

                this.SetBaseAttackId(false, e.AttackId);
            }
        }
        private void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;

            // This uses the same weapon test as the start handler, which keeps
            // BlockingAnimationCount balanced.
            if (e.Weapon == this.Soush.Weapon)
                this.BlockingAnimationCount--;
        }
        private void OnBlockStartEventHandler(PankapuEventArgs args)
        {
            BlockStartEvent e = args.Event as BlockStartEvent;

            if (e.Actor == this.Actor)
            {
                this.BlockingAnimationCount++;

                // Queues the one-shot block start and then the block loop; only the loop entry is
                // passed true.
                this.PlayAnimations(
                    new AnimationInfo(BLOCK_START_ANIMATION),
                    new AnimationInfo(BLOCK_LOOP_ANIMATION, true)
                );
            }
        }
        private void OnBlockEndEventHandler(PankapuEventArgs args)
        {
            BlockEndEvent e = args.Event as BlockEndEvent;

            // No animation is played here. SoushController plays OK_block_end itself and calls
            // EndBlock when that animation finishes.
            if (e.Actor == this.Actor)
                this.BlockingAnimationCount--;
        }
        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;

            // Only blocked hits on this Soush react: the block-hit animation plays, then the block
            // loop resumes. Unblocked hits are ignored here.
            if (e.Target == this.Actor && e.IsBlocked)
            {
                this.PlayAnimations(
                    new AnimationInfo(BLOCK_HIT_ANIMATION),
                    new AnimationInfo(BLOCK_LOOP_ANIMATION, true)
                );
            }
        }

        // Spawn
        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Only invoked spawns use the spawn effect; other spawn ids get just the base
            // behaviour.
            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                UnityEngine.MeshRenderer m_spiderMeshRenderer = this.Skeleton.GetComponent<UnityEngine.MeshRenderer>();
                // The body mesh stays hidden until the effect raises DisplayBody.
                m_spiderMeshRenderer.enabled = false;

                this.m_spawnFx = EnemySpawnFxManager.Singleton.Display(this.SpawnFxPosition.position, this.SpawnFxScale, this.Actor);
                this.m_spawnFx.DisplayBody += new System.EventHandler(onSpawnFxDisplayBodyEventHandler);
                
                this.m_spawnFx.gameObject.SetActive(true);
            }
        }
        private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
        {
            // Removing a new delegate for the same method detaches the earlier one. Dropping the
            // effect reference first means a later DisplayBody from it is not handled here. The
            // mesh is then shown and EndSpawn finishes the spawn begun in startSpawnImpl.
            this.m_spawnFx.DisplayBody -= new System.EventHandler(onSpawnFxDisplayBodyEventHandler);
            this.m_spawnFx = null;

            UnityEngine.MeshRenderer m_spiderMeshRenderer = this.Skeleton.GetComponent<UnityEngine.MeshRenderer>();
            m_spiderMeshRenderer.enabled = true;

            this.Actor.EndSpawn();
        }

        // Death
        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            // The base despawn handling is not called, so despawn ids other than death do nothing
            // in this animator.
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                this.BlockingAnimationCount++;
                this.PlayAnimation(DEATH);
            }
        }
        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            string name = trackEntry.Animation.Name;
            
            // The end of the death animation completes the despawn.
            if (name == DEATH)
                this.Actor.EndDespawn();

            // Any animation end while the weapon is still attacking closes that attack with the id
            // saved in OnAttackStartEventHandler. The attack therefore lasts until the first
            // animation that ends after it starts.
            if(this.Soush.Weapon.IsAttacking)
                this.Soush.Weapon.EndAttackById(this.GetBaseAttackId(false));
        }
    }
}
