/*
 * Deals repeated life-point damage to actors of the types in Target while their colliders overlap
 * this trigger. Entering colliders are grouped per actor into ActorInfo records, drawn from a
 * static pool shared by every zone and returned on exit or destroy. A first hit lands on entry, or
 * for actors already inside when the zone is enabled. Run then repeats hits every HitDelay
 * seconds, or every frame when HitDelay is zero, and turns the zone off after
 * DamagesEnabledDuration. A hit tries each of the actor's colliders until one FeatureChangeAction
 * starts; if none starts, the hit is marked cancelled and retried every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using Pankapu;
using Pankapu.Helper;

namespace Pankapu
{
	public class LethalZone : GameElement
	{
		public enum ELethalZoneType
		{
			Undefined,
			Lava,
			LaserWall,
			SuwataBramble,
			FaithLureTimako
		}

		/// <summary>
		/// One overlapping actor: its colliders currently inside, the time accumulated toward its
		/// next repeat hit, and whether its last hit was refused.
		/// </summary>
		public class ActorInfo
		{
			public Actor Actor;			
			public List<Collider2D> Colliders { get; private set; }
			public float Time;
			public bool HitHasBeenCancelled;
			
			public ActorInfo(Actor actor, Collider2D collider)
			{
				Actor = actor;
				Colliders = new List<Collider2D>();
				Colliders.Add(collider);
			}
		}

		/// <summary>
		/// Static, so records freed by any zone can be reused by any other.
		/// </summary>
		private static Queue<ActorInfo> m_availableActorInfo = new Queue<ActorInfo>();

		[Header("Damages")]
		[EnumFlag]
		public EActorType Target = EActorType.Player;
		public int DamagesPerHit = 25;
		public bool CanHitMultipleTimes = true;
		public float HitDelay = 1f;
		public bool HitPositionCollider = true;
		public float DamagesEnabledDuration;
		public bool CauseDeath;
		public bool CauseDizziness = true;
		[Header("Source")]
		public AbstractWeapon SourceWeapon;
		public Actor SourceActor;
		public EAegisType SourceAegis;

		private List<ActorInfo> m_actors = new List<ActorInfo>();
		[Header("Misc.")]
		public ELethalZoneType LethalZoneType;
		private float m_damagesEnabledTimerProgress;

		public GameElement Source
		{
			get
			{
				if(SourceWeapon != null)
				{
					// The weapon's owner takes priority over SourceActor; with neither set, the
					// zone is its own source.
					return SourceWeapon.Owner;
				}
				else if(ReferenceEquals(SourceActor, null) == false)
				{
					return SourceActor;
				}
				
				return this;
			}
		}
		/// <summary>
		/// A pooled record has every field reset, so it is indistinguishable from a new one.
		/// </summary>
		public static ActorInfo GetActorInfo(Actor actor, Collider2D collider)
		{
			if(m_availableActorInfo.Count > 0)
			{
				ActorInfo actorInfo = m_availableActorInfo.Dequeue();
				actorInfo.HitHasBeenCancelled = false;
				actorInfo.Time = 0f;
				actorInfo.Actor = actor;
				actorInfo.Colliders.Clear();
				actorInfo.Colliders.Add(collider);
				return actorInfo;
			}
			else
			{
				return new ActorInfo(actor, collider);
			}
		}
		public static void FreeActorInfo(ActorInfo actorInfo)
		{
			m_availableActorInfo.Enqueue(actorInfo);
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			for(int i=0; i<m_actors.Count; i++)
			{
				FreeActorInfo(m_actors[i]);
			}
			
			m_actors.Clear();
			m_actors = null;

			SourceWeapon = null;
			SourceActor = null;
		}		
		protected override void OnEnable()
		{
			base.OnEnable();

			// Restarts the DamagesEnabledDuration countdown each time the zone is enabled.
			m_damagesEnabledTimerProgress = 0;

			for(int i=0; i<m_actors.Count; i++)
			{
				ActorInfo actorInfo = m_actors[i];
				
				// firstDamages bypasses the delay check, so actors already inside are hit the
				// moment the zone switches on.
				ApplyDamages(actorInfo, true);
			}
		}
		protected override void OnDisable()
		{
			base.OnDisable();

			for(int i=0; i<m_actors.Count; i++)
			{
				ActorInfo actorInfo = m_actors[i];
				
				// Records stay while disabled so overlaps keep being tracked; zeroing Time makes
				// repeat hits wait a full delay after re-enabling.
				actorInfo.Time = 0f;
			}
		}
		public override void Run()
		{
			base.Run();

			// A duration of zero or less means the zone stays enabled indefinitely.
			if(DamagesEnabledDuration > 0f)
			{
				m_damagesEnabledTimerProgress += Time.deltaTime;
				
				if(m_damagesEnabledTimerProgress > DamagesEnabledDuration)
				{
					// Disabling runs OnDisable, and the return skips damage for this frame.
					enabled = false;
					return;
				}
			}

			if(CanHitMultipleTimes == true)
			{
				for(int i=0; i<m_actors.Count; i++)
				{
					ActorInfo actorInfo = m_actors[i];
					
					// With a zero delay the Time >= HitDelay check in ApplyDamages always passes,
					// so the actor is hit every frame.
					if(HitDelay == 0f)
					{
						ApplyDamages(actorInfo, false);
					}
					else if(actorInfo.HitHasBeenCancelled == true)
					{
						ApplyDamages(actorInfo, false);
					}
					else
					{
						actorInfo.Time += Time.deltaTime;
						
						// Catches up missed hits after a long frame: HitDelay 1 and Time 2.3 give
						// two hits, and Time keeps the 0.3 remainder.
						int count = (int)(actorInfo.Time / HitDelay);
						for(int j=0; j<count; j++)
						{
							ApplyDamages(actorInfo, false);
						}
						actorInfo.Time -= count * HitDelay;
					}
				}
			}
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			Actor actor;
			// && binds tighter than ||, so the actor comes from its position collider or from its
			// weapon-hit collider, depending on HitPositionCollider.
			if(HitPositionCollider == true && ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor) == true
			   ||
			   HitPositionCollider == false && ColliderUtils.TryGetActor(collider, ActorCollider.EType.WeaponHit, out actor) == true)
			{
				// Target is a flag mask; any shared bit selects the actor.
				if((actor.ActorType & Target) != 0)
				{
					ActorInfo actorInfo = m_actors.Find(x => x.Actor == actor);
					// A collider already recorded is ignored; a second collider of a known actor
					// is added and, if enabled, causes another first hit.
					if(actorInfo == null || actorInfo.Colliders.Contains(collider) == false)
					{
						if(actorInfo == null)
						{
							actorInfo = GetActorInfo(actor, collider);
							m_actors.Add(actorInfo);
						}
						else
						{
							actorInfo.Colliders.Add(collider);
						}

						// While disabled the overlap is still recorded, so OnEnable can hit it
						// later.
						if(enabled == true)
						{					
							ApplyDamages(actorInfo, true);
						}
					}
				}
			}
		}
		private void OnTriggerExit2D(Collider2D collider)
		{
			Actor actor;
			if(HitPositionCollider == true && ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor) == true
			   ||
			   HitPositionCollider == false && ColliderUtils.TryGetActor(collider, ActorCollider.EType.WeaponHit, out actor) == true)
			{
				ActorInfo actorInfo = m_actors.Find(x => x.Actor == actor);
				if(actorInfo != null)
				{
					actorInfo.Colliders.Remove(collider);
					// The record is freed only when the actor's last collider leaves.
					if(actorInfo.Colliders.Count == 0)
					{
						m_actors.Remove(actorInfo);
						FreeActorInfo(actorInfo);
					}
				}
			}
		}

		protected void ApplyDamages(ActorInfo actorInfo, bool firstDamages)
		{
			// A zone with no damage and no CauseDeath never acts.
			if(DamagesPerHit != 0 || CauseDeath == true)
			{
				// A hit passes when it is the first, when the repeat delay has been reached, or
				// when the previous hit was refused.
				if(firstDamages == true
				   || CanHitMultipleTimes == true && actorInfo.Time >= HitDelay
				   || actorInfo.HitHasBeenCancelled == true)
				{
					int count = 0;
					for(int i=0; i<actorInfo.Colliders.Count; i++)
					{						
						FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction();
						action.FeatureType = EFeatureType.LifePoints;
						action.Operation = EOperationType.Add;
						action.Source = this;
						action.Weapon = SourceWeapon;
						action.Reason = EFeatureChangeReason.LethalZone;
						action.CauseDizziness = CauseDizziness;
						action.BaseModifier = -DamagesPerHit;
						action.Target = actorInfo.Actor;
						action.TargetCollider = actorInfo.Colliders[i];

						// Start returning false counts as a refusal; the first accepted action
						// stops the loop, so each call lands at most one hit however many
						// colliders the actor has.
						if(action.Start() == false)
						{
							count++;
						}
						else
						{
							actorInfo.HitHasBeenCancelled = false;

							break;
						}
					}

					// Every collider refused, e.g. two colliders and count 2, so the hit is
					// flagged for a retry on the next frame.
					if(count == actorInfo.Colliders.Count)
					{
						actorInfo.Time = 0f;
						actorInfo.HitHasBeenCancelled = true;
					}
				}
			}
		}
	}
}
