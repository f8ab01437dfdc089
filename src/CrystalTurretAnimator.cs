/*
 * Drives the crystal turret's Spine skeleton from game events. It swaps life skins as life points
 * change, plays the startup, loop and end attack animations around the turret's weapon, and shows
 * spawn and death effects. An attack runs in this order: AttackStart plays startup then loop and
 * raises the blocking count, WeaponDesactivation plays the end animation, completion of that
 * animation calls Weapon.EndAttack, and AttackEnd lowers the count. Spawn and despawn hide the
 * mesh while an effect plays, then hand control back through Actor.EndSpawn or Actor.EndDespawn
 * once the effect reports. The controller turns the bone found in Start through
 * GelatynLookToTheRight.
 */
namespace Pankapu
{
    public class CrystalTurretAnimator : DizzyActorAnimator
    {
        /// <summary>
        /// Particle effect enabled on a death despawn; its Disabled event is what ends the despawn.
        /// </summary>
        public ParticleSystemController DeathFX;

        [UnityEngine.HeaderAttribute("SpawnFX")]
        public UnityEngine.Transform SpawnFxPosition;
        /// <summary>
        /// Spawn effect in flight during an invoked spawn; null again once it has signalled
        /// DisplayBody.
        /// </summary>
        private EnemySpawnFx m_spawnFx;

        public UnityEngine.Vector3 SpawnFxScale = UnityEngine.Vector3.one;
        /// <summary>
        /// Found by name in Start and null until then, so GelatynLookToTheRight must not be set
        /// before Start has run.
        /// </summary>
        private Spine.Bone m_gelatynBone;

        public CrystalTurret CrystalTurret
        {
            get;
            protected set;
        }

        protected override void initializeVars()
        {
        }

        protected override void Awake()
        {
            // The first skeleton is chosen before base.Awake so the base setup already sees it.
            this.Skeleton = this.Skeletons[0];
            base.Awake();

            // Null if the actor is not a CrystalTurret, and every weapon check below dereferences
            // it.
            this.CrystalTurret = this.Actor as CrystalTurret;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.DeathFX = null;
            this.SpawnFxPosition = null;
            this.m_spawnFx = null;
            this.CrystalTurret = null;
            this.m_gelatynBone = null;
        }

        protected override void Start()
        {
            base.Start();

            // The bone lookup uses the skeleton that base.Start has prepared.
            this.m_gelatynBone = this.Skeleton.skeleton.FindBone("GELATYN_ROOT");
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            this.PlayAnimation(this.IdleAnimation, false, 0, 0);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Each registration is mirrored in OnDisable with the same type, priority and handler,
            // so removal matches exactly.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, this.OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, this.OnAttackEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, this.OnLifePointsChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, this.OnWeaponDesactivationEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, this.OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, this.OnAttackEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, this.OnLifePointsChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, this.OnWeaponDesactivationEventHandler);
        }

        public bool GelatynLookToTheRight
        {
            set
            {
                // true gives scaleX 1 and false gives -1, mirroring the bone horizontally.
                this.m_gelatynBone.scaleX = value ? 1f : -1f;
            }
        }

        ////////////////////////////////////////////////////////////////////////
        ///////////////////////////////EVENTS///////////////////////////////////
        ////////////////////////////////////////////////////////////////////////

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            // Reacts only to this turret's own weapon.
            if(e.Weapon == this.CrystalTurret.Weapon)
            {
                // Raised once per attack and lowered in OnAttackEndEventHandler.
                this.BlockingAnimationCount++;

                // Startup plays once, then the loop repeats until the end animation replaces it.
                this.PlayAnimations(new ActorAnimator.AnimationInfo[]
                {
                    new ActorAnimator.AnimationInfo("OK_attack_01_startup", false),
                    new ActorAnimator.AnimationInfo("OK_attack_02_loop", true)
                });
            }
        }

        private void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;

            // Checks both owner and weapon identity before releasing the blocking count taken on
            // AttackStart.
            if (e.Weapon.Owner == this.Actor && e.Weapon == this.CrystalTurret.Weapon)
                this.BlockingAnimationCount--;
        }

        private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;

            if (e.Target.Equals(this.Actor))
            {
                // The ratio is clamped at 0, so negative life points cannot push the skin index
                // above 3.
                float ratio = UnityEngine.Mathf.Max(0, (float)this.CrystalTurret.LifePointsFeature.Value / (float)this.CrystalTurret.LifePointsFeature.MaxValue);
                // Maps the ratio to skins 1 to 3. Full life gives 1 + ceil(0) = 1, 75% gives 1 +
                // ceil(0.5) = 2, and 40% or 0 gives 1 + ceil(1.2 or 2) = 3. Any ratio above one
                // half and below full picks skin 2.
                int skinIndex = 1 + UnityEngine.Mathf.CeilToInt((1f - ratio) * 2f);
                // Two-digit format, e.g. "Life_02".
                this.Skeleton.skeleton.SetSkin("Life_" + skinIndex.ToString("00"));
            }
        }

        private void OnWeaponDesactivationEventHandler(PankapuEventArgs args)
        {
            WeaponDesactivationEvent e = args.Event as WeaponDesactivationEvent;

            if (e.Weapon.Owner == this.Actor && e.Weapon == this.CrystalTurret.Weapon)
            {
                // Completion of this animation, caught in onAnimationEndEventHandler, is what ends
                // the attack.
                this.PlayAnimation("OK_attack_03_end", false, 0, 0);
            }
        }

        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            base.startSpawnImpl(e);

            // Only invoked spawns use the effect; other spawn IDs only run the base behaviour.
            if (e.SpawnID == SPAWN_ID_INVOKED)
            {
                // The mesh stays hidden until the effect signals DisplayBody.
                this.Skeleton.GetComponent<UnityEngine.MeshRenderer>().enabled = false;

                this.m_spawnFx = EnemySpawnFxManager.Singleton.Display(this.SpawnFxPosition.position, this.SpawnFxScale, this.Actor);
                m_spawnFx.DisplayBody += this.onSpawnFxDisplayBodyEventHandler;
                this.m_spawnFx.gameObject.SetActive(true);
            }
        }

        private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
        {
            // The handler is detached first so it runs once per spawn effect.
            this.m_spawnFx.DisplayBody -= this.onSpawnFxDisplayBodyEventHandler;
            this.m_spawnFx = null;

            this.Skeleton.GetComponent<UnityEngine.MeshRenderer>().enabled = true;

            // The spawn ends only here, after the body has been shown again.
            this.Actor.EndSpawn();
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            // Only death despawns play the effect; other despawn IDs do nothing here.
            if(e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                this.Skeleton.GetComponent<UnityEngine.MeshRenderer>().enabled = false;

                this.DeathFX.gameObject.SetActive(true);
                // EndDespawn waits for the effect to report that it has been disabled.
                this.DeathFX.Disabled += this.OnDeathFXDisabledEventHandler;
            }
        }

        private void OnDeathFXDisabledEventHandler(object sender, System.EventArgs e)
        {
            // One-shot: detached before ending the despawn.
            this.DeathFX.Disabled -= this.OnDeathFXDisabledEventHandler;
            this.Actor.EndDespawn();
        }

        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);
            string name = trackEntry.Animation.Name;

            // Ending the attack here closes the cycle that WeaponDesactivation started.
            if (name == "OK_attack_03_end")
                this.CrystalTurret.Weapon.EndAttack(false);
        }
    }
}
