/*
 * Animates the Kardigan on three Spine tracks. Main animations go through PlayAnimation, the guard
 * reaction goes on track 1, and the spawn flame loop plays on track 2 until a "flameOff" animation
 * event clears it. An attack raises the blocking count on AttackStart, ends the weapon attack when
 * the attack animation completes, and lowers the count on AttackEnd. Death plays the death
 * animation under a blocking count and ends the despawn when it completes. Invoked spawns hide the
 * mesh behind a spawn effect until it signals DisplayBody.
 */
namespace Pankapu
{
    public class KardiganAnimator : DizzyActorAnimator
    {
        [UnityEngine.HeaderAttribute("SpawnFX")]
        public UnityEngine.Transform SpawnFxPosition;
        /// <summary>
        /// Spawn effect shown during an invoked spawn; null once it has signalled DisplayBody.
        /// </summary>
        private EnemySpawnFx m_spawnFx;

        public UnityEngine.Vector3 SpawnFxScale = UnityEngine.Vector3.one;

        private const string ATTACK = "OK_attack";
        private const string FLAME_LOOP = "OK_flameLoop";
        private const string GUARD = "OK_guard";

        /// <summary>
        /// Typed actor cached in Awake and used for its Weapon.
        /// </summary>
        private Kardigan m_actor;

        protected override void initializeVars()
        {
        }

        protected override void Awake()
        {
            // The cast and skeleton choice happen before base.Awake so both are ready when the
            // base setup runs.
            this.m_actor = this.Actor as Kardigan;

            this.Skeleton = this.Skeletons[0];
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.SpawnFxPosition = null;
            this.m_spawnFx = null;

            this.m_actor = null;
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            this.PlayAnimation(this.IdleAnimation, false, 0, 0);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Mirrored in OnDisable with identical type, priority and handler.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, this.OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, this.OnAttackEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ProjectileSendBack, EventDispatcher.EPriority.Display, this.onProjectileSendBackEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, this.onWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, this.OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, this.OnAttackEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.ProjectileSendBack, EventDispatcher.EPriority.Display, this.onProjectileSendBackEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, this.onWeaponHitEventHandler);
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            if (e.Weapon == this.m_actor.Weapon)
            {
                // Matched by the decrement in OnAttackEndEventHandler.
                this.BlockingAnimationCount++;

                this.PlayAnimation(ATTACK, false, 0, 0);
            }
        }

        private void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;

            if (e.Weapon == this.m_actor.Weapon)
                this.BlockingAnimationCount--;
        }

        private void onProjectileSendBackEventHandler(PankapuEventArgs args)
        {
            ProjectileSendBackEvent e = args.Event as ProjectileSendBackEvent;

            if(e.SendBackSource == this.Actor)
            {
                // The guard plays once on track 1, overlaying the main track instead of replacing
                // it.
                this.Skeleton.state.SetAnimation(1, GUARD, false);
            }
        }

        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;

            // Handles blocked hits that were not sent back; send-backs are handled in
            // onProjectileSendBackEventHandler.
            if(e.Target == this.Actor && e.IsBlocked && !e.SendBack)
            {
                this.Skeleton.state.SetAnimation(1, GUARD, false);
            }
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // The flame loop starts on every spawn, whatever the spawn ID, and runs until a
            // flameOff event.
            this.Skeleton.state.SetAnimation(2, FLAME_LOOP, true);

            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                // The mesh stays hidden until DisplayBody.
                this.Skeleton.GetComponent<UnityEngine.MeshRenderer>().enabled = false;

                this.m_spawnFx = EnemySpawnFxManager.Singleton.Display(this.SpawnFxPosition.position, this.SpawnFxScale, this.Actor);
                m_spawnFx.DisplayBody += this.onSpawnFxDisplayBodyEventHandler;
                this.m_spawnFx.gameObject.SetActive(true);
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
        {
            // Detached so it runs once per spawn effect.
            this.m_spawnFx.DisplayBody -= this.onSpawnFxDisplayBodyEventHandler;
            this.m_spawnFx = null;

            this.Skeleton.GetComponent<UnityEngine.MeshRenderer>().enabled = true;

            this.Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                // The count is raised for the death animation; EndDespawn follows when it
                // completes.
                this.BlockingAnimationCount++;

                this.PlayAnimation(DEATH, false, 0, 0);
            }
        }

        // Called when an animation is finished
        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);
            string name = trackEntry.Animation.Name;
            
            if (name == DEATH)
            {
                // The despawn ends only after the whole death animation has played.
                this.Actor.EndDespawn();
            }
            else if (name == ATTACK)
            {
                // The attack ends when its animation finishes; the AttackEnd handler then releases
                // the blocking count.
                this.m_actor.Weapon.EndAttack(false);
            }
        }

        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if (e.Data.Name == "flameOff")
                this.Skeleton.state.ClearTrack(2);
        }
    }
}
