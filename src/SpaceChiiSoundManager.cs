/*
 * Plays FMOD emitters in response to dispatcher events about one SpaceChii, Target. The handlers
 * are registered at Condition priority in OnEnable and removed in OnDisable with the same type,
 * priority and method, so each one is active only while this component is enabled. Every handler
 * first checks that the event concerns Target, then picks which emitter to play or stop. The
 * Reactor emitter is started at the end of a spawn and stopped on a despawn that happens while
 * Target is dead.
 */
namespace Pankapu
{
	using UnityEngine;
	using FMODUnity;

	/// <summary> Sound manager of Space Chii's skin (not the player) </summary>
	public class SpaceChiiSoundManager : MonoBehaviour
	{
		public SpaceChii Target;
		public StudioEventEmitter BlueProjectile;
		public StudioEventEmitter RedProjectile;
		public StudioEventEmitter Reactor;
		public StudioEventEmitter ActionPointsNeededEmitter;
		public StudioEventEmitter AegisChangeEmitter;
		public StudioEventEmitter RespawnEmitter;
		public StudioEventEmitter DeathEmitter;
		public StudioEventEmitter HitEmitter;

		private void OnDestroy()
		{
			this.Target = null;
			this.BlueProjectile = null;
			this.RedProjectile = null;
			this.Reactor = null;
			this.ActionPointsNeededEmitter = null;
			this.AegisChangeEmitter = null;
			this.RespawnEmitter = null;
			this.DeathEmitter = null;
			this.HitEmitter = null;
		}

		private void OnEnable()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, onAegisChangeStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Condition, onFeatureChangeCancelledEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, onLifePointsChangeEventHandler);
		}

		private void OnDisable()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, onAegisChangeStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Condition, onFeatureChangeCancelledEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, onLifePointsChangeEventHandler);
		}

		private void onAegisChangeStartEventHandler(PankapuEventArgs args)
		{
			AegisChangeStartEvent e = args.Event as AegisChangeStartEvent;
			if(e.Target == this.Target)
			{
				this.AegisChangeEmitter.Play();
			}
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
			// Only projectile attacks by Target make a sound.
			if(e.Weapon.Owner == this.Target && e.Weapon.IsProjectile)
			{
				// Bravery plays the red sound and Faith the blue sound; any other aegis plays
				// nothing.
				switch(this.Target.CurrentAegisType)
				{
					case EAegisType.Bravery : this.RedProjectile.Play(); break;
					case EAegisType.Faith : this.BlueProjectile.Play(); break;
				}
			}
		}

		private void onSpawnStartEventHandler(PankapuEventArgs args)
		{
			SpawnStartEvent e = args.Event as SpawnStartEvent;
			// Only spawns with the ID "Respawn" play this sound, while the end of any spawn of
			// Target starts Reactor.
			if(e.Target == this.Target && e.SpawnID == "Respawn")
			{
				this.RespawnEmitter.Play();
			}
		}

		private void onSpawnEndEventHandler(PankapuEventArgs args)
		{
			SpawnEndEvent e = args.Event as SpawnEndEvent;
			if(e.Target == this.Target)
			{
				this.Reactor.Play();
			}
		}

		private void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent e = args.Event as DespawnStartEvent;
			// A despawn while Target is still alive plays no death sound and leaves Reactor
			// running.
			if(e.Target == this.Target && this.Target.IsDead)
			{
				this.DeathEmitter.Play();
				this.Reactor.Stop();
			}
		}

		private void onFeatureChangeCancelledEventHandler(PankapuEventArgs args)
		{
			FeatureChangeCancelledEvent e = args.Event as FeatureChangeCancelledEvent;
			// A cancelled action points change plays the cue for needing action points.
			if(this.Target.Equals(e.Target) && e.Feature == EFeatureType.ActionPoints)
			{
				this.ActionPointsNeededEmitter.Play();
			}
		}

		private void onLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;
			// Only life point changes that name a weapon play a sound.
			if(this.Target.Equals(e.Target) && e.Weapon)
			{
				ShmupProjectile projectile = e.Weapon as ShmupProjectile;
				// A ShmupProjectile with Absorbsion set stays silent; every other weapon plays the
				// hit sound.
				if(projectile == null || !projectile.Absorbsion)
				{
					this.HitEmitter.Play();
				}
			}
		}
	}
}
