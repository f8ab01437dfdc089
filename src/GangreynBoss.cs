/*
 * Defines the boss actor: its life pool, its ray and projectile weapons, and dispatcher handlers
 * that reshape what happens when it is struck. It cancels hits from its own projectile type until
 * that projectile has been sent back enough times. It cancels dizziness from any other weapon, and
 * it rescales every negative life change, treating its projectile differently from other weapons.
 * The cutscene methods drive the projectile thrower directly: throw, send the thrown projectile
 * back from the player, and end that projectile's attack.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu {
	public class GangreynBoss : MovableActor, IBoss {
		
		//**********************************************************

		public HittingWeapon								TopRay;
		public HittingWeapon								BottomRay;
		public HittingWeapon								BottomTopRay;
		public HittingWeapon								CrossRay;
		public HittingWeapon								RectRay;
		public GangreynBossProjectileThrower				ProjectileThrower;
		public GangreynBossVerticalRay						VerticalRay;
		public GangreynBossFallingProjectileThrower			FallingProjectileThrower;
		[HeaderAttribute("Gangreyn")]
		public int											LifePoints = 4000;
		public int											SendBackCount = 2;

		//**********************************************************

		public override EActorType 						ActorType { get{ return EActorType.Enemy; } }
		public override EActorID 						ActorID { get{ return EActorID.GangreynBoss; } }
		public LifePointsFeature						LifePointsFeature { get; protected set; }
		public int										MaxLifePoints { get{ return LifePointsFeature.MaxValue; } }
		/// <summary>
		/// Fraction of the life pool left; for example, 1000 of 4000 gives 0.25.
		/// </summary>
		public float									LifeBarProgress { get{ return (float)LifePointsFeature.Value / (float)LifePointsFeature.MaxValue; } }
		/// <summary>
		/// Counts as dead at zero or below, not only at exactly zero.
		/// </summary>
		public override bool							IsDead { get{ return LifePointsFeature.Value <= 0; } }

		//**********************************************************

		#region Main

		//**********************************************************

		protected override void Awake() {
			base.Awake();

			// The feature is created here and filled in Initialize. MaxLifePoints, LifeBarProgress
			// and IsDead all dereference it, so they only work between Awake and OnDestroy, which
			// nulls it.
			LifePointsFeature	= new LifePointsFeature(this);
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			TopRay						= null;
			BottomRay					= null;
			BottomTopRay				= null;
			CrossRay					= null;
			RectRay						= null;
			ProjectileThrower			= null;
			VerticalRay					= null;
			FallingProjectileThrower	= null;

			LifePointsFeature.Uninitialize();
			LifePointsFeature	= null;
		}

		//**********************************************************

		protected override void OnEnable() {
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit,			EventDispatcher.EPriority.Validator,		onWeaponHitEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange,	EventDispatcher.EPriority.Invulnerability,	onLifePointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart,	EventDispatcher.EPriority.Validator,		onDizzinessStartEventHandler);
		}

		//**********************************************************

		protected override void OnDisable() {
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit,			EventDispatcher.EPriority.Validator,		onWeaponHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange,	EventDispatcher.EPriority.Invulnerability,	onLifePointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart,		EventDispatcher.EPriority.Validator,		onDizzinessStartEventHandler);
		}

		//**********************************************************

		protected override void Initialize() {
			// The life pool is filled from the inspector value LifePoints, 4000 by default.
			LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
		}
		#endregion

		//**********************************************************

		#region Implementation

		//**********************************************************

		protected override void despawnStartImpl(DespawnStartEvent e) {
			base.despawnStartImpl(e);

			LifePointsFeature.Uninitialize();
		}

		//**********************************************************

		private void onLifePointsChangeEventHandler(PankapuEventArgs args) {
			var	e = args.Event as LifePointsChangeEvent;

			// Only damage to this boss, that is a negative modifier, is rewritten; positive
			// changes and changes to other targets pass through.
			if (Equals(e.Target)
			&&	e.Modifier < 0) { 
				GangreynBossProjectile projectile = e.Weapon as GangreynBossProjectile;
				if (projectile) {
					// The adjustment is derived from the current modifier. For a modifier of -50,
					// a projectile passes -1950 and any other weapon passes 49; added to -50,
					// these give -2000 and -1.
					e.Modify(-2000 - e.Modifier);
				} else {
					e.Modify((-e.Modifier) - 1);
				}
			}
		}

		//**********************************************************

		private void onDizzinessStartEventHandler(PankapuEventArgs args) {
			var e = args.Event as DizzinnessStartEvent;

			if (Equals(e.Actor)) {
				GangreynBossProjectile projectile = e.Weapon as GangreynBossProjectile;
				// Dizziness aimed at the boss is cancelled unless the weapon is a
				// GangreynBossProjectile.
				if (!projectile) {
					e.IsCancelled = true;
				}
			}
		}

		//**********************************************************

		private void onWeaponHitEventHandler(PankapuEventArgs args) {
			var e = args.Event as WeaponHitEvent;

			if (Equals(e.Target)) {
				GangreynBossProjectile projectile = e.Weapon as GangreynBossProjectile;
				// With the default SendBackCount of 2, the boss's projectile is cancelled on hit
				// while it has been sent back 0 or 1 times, and lands from the second send-back
				// on. Hits from other weapons are not touched here.
				if (projectile 
				&& 	projectile.SendBackCount < SendBackCount) {
					e.IsCancelled = true;
				}
			}
		}
		#endregion

		//**********************************************************
		/// <summary>
		/// Cutscene projectile.
		/// </summary>
		public void CutsceneProjectile() {
			ProjectileThrower.Use();
		}

		//**********************************************************
		/// <summary>
		/// Cutscene projectile send back.
		/// </summary>
		public void CutsceneProjectileSendBack() {
			// Nothing happens when no projectile has been thrown yet or when the thrown one has
			// been destroyed.
			if (ProjectileThrower.ProjectileThrowed) {
				ProjectileSendBackAction a = ActionPool<ProjectileSendBackAction>.GetAction();
				a.Weapon			= ProjectileThrower.ProjectileThrowed;
				// The player is given as the source, so the projectile is returned as if the
				// player had repelled it.
				a.SendBackSource	= Player.Singleton;
				a.Start();
			}
		}
		//**********************************************************

		/// <summary>
		/// Cutscene the projectile impact.
		/// </summary>
		public void CutsceneProjectileImpact() {
			if (ProjectileThrower.ProjectileThrowed) {
				// Ends the thrown projectile's attack at once, for the cutscene impact.
				ProjectileThrower.ProjectileThrowed.EndAttack();
			}
		}
	}
}
