/*
 * While the attack is being prepared, Run gathers opponents overlapping the camera view each
 * frame. It sorts them by distance from the weapon and keeps up to MaxArrowCount nearest as
 * targets. Once preparation has lasted longer than its duration, one marker is moved to each
 * target and the rest are hidden. On the first attacking frame, every target gets a projectile in
 * a single loop. InitializeProjectile reads the loop's m_targetIndex and m_targetCount to fan the
 * arrows evenly across ±ProjectileMaxAngle. Dispatcher events clear the targets when preparation
 * starts and hide the markers when preparation is cancelled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
	public class ArdourChargedBow : ThrowingWeapon
	{
		#region Fields

			public float ProjectileMaxAngle = 45f;
            public LayerMask HitLayer;
            public ArdourChargedBowTargeting Targeting;
			/// <summary>
			/// Sizes both the target array, in Awake, and the marker pool, on first preparation, so
			/// changing it afterwards resizes neither.
			/// </summary>
			public int MaxArrowCount = 30;

            ActorCollider[] m_targets;
            int m_targetIndex;
            int m_targetCount;
            Collider2D[] m_overlapResults;
            /// <summary>
            /// SortedList orders its keys ascending, so enumeration visits the nearest actor first.
            /// Keys must be unique.
            /// </summary>
            SortedList<float, ActorCollider> m_nearestActors;
			ArdourChargedBowTargeting[] m_targetings;
			/// <summary>
			/// Makes the throw loop run once per attack; cleared when preparation starts.
			/// </summary>
			bool m_projectileThrowed;

		#endregion

		#region Weapon

		protected override void Awake ()
		{
			base.Awake ();
			m_targets = new ActorCollider[MaxArrowCount];
		}
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Targeting = null;
            m_targets = null;
            m_overlapResults = null;
            m_nearestActors = null;
			m_targetings = null;
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, onAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, onAttackPreparationEndEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, onAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, onAttackPreparationEndEventHandler);
        }
		public override void Run ()
		{
			base.Run ();
			if (IsPreparing)
			{
				// Built on the first frame of preparation: a 100-collider buffer, the sorted list,
				// and MaxArrowCount markers cloned from Targeting, each given its Index and left
				// inactive.
				if (m_overlapResults == null)
				{
					m_overlapResults = new Collider2D [100];
					m_nearestActors = new SortedList<float, ActorCollider> ();
					m_targetings = new ArdourChargedBowTargeting [MaxArrowCount];
					for (int i = 0; i < m_targetings.Length; i++)
					{
						var targeting = Instantiate (Targeting);
						m_targetings [i] = targeting;
						targeting.Index = i;
						targeting.gameObject.SetActive (false);
					}
				}
				var cam = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera;
				var halfY = cam.orthographicSize;
				var halfX = halfY * cam.aspect;
				// View rectangle. For example, a camera at (0,0) with size 5 and aspect 2 spans
				// (-10,-5) to (10,5).
				var min = new Vector2 (InSceneSingleton<GameManager>.Singleton.MainCamera.Position.x - halfX, InSceneSingleton<GameManager>.Singleton.MainCamera.Position.y - halfY);
				var max = new Vector2 (InSceneSingleton<GameManager>.Singleton.MainCamera.Position.x + halfX, InSceneSingleton<GameManager>.Singleton.MainCamera.Position.y + halfY);
				// At most 100 colliders are reported per frame, because the call fills only the
				// buffer's length.
				var count = Physics2D.OverlapAreaNonAlloc (min, max, m_overlapResults, HitLayer);
				for (int i = 0; i < count; i++)
				{
					Actor actor;
					ActorCollider actorCollider;
					// Keeps only opponent weapon-hit colliders of in-game actors that do not send
					// projectiles back.
					if (Helper.ColliderUtils.IsAnOpponent (Owner, m_overlapResults [i], ActorCollider.EType.WeaponHit, out actor, out actorCollider) && actor.IsInGame && !actorCollider.SendBackProjectile)
					{
						var distance = Vector3.Distance (actor.Position, Position);
						// Equal distances are bumped by 0.01 until unique. For example, two actors
						// at 3.0 become 3.0 and 3.01.
						while (m_nearestActors.ContainsKey (distance))
						{
							distance += .01f;
						}
						m_nearestActors.Add (distance, actorCollider);
					}
				}
				m_targetCount = 0;
				foreach (var keyValuePair in m_nearestActors)
				{
					m_targets [m_targetCount++] = keyValuePair.Value;
                    if (m_targetCount==m_targets.Length)
                    {
                        break;
                    }
				}

				// Cleared every frame, so each frame's ranking starts fresh.
				m_nearestActors.Clear ();

				// Setting TargetPosition also schedules a hidden marker to appear, so markers show
				// only after the preparation time passes.
				if (AttackPreparationTimer > Preparation.Duration)
				{
					for (int i = 0; i < m_targetCount; i++)
					{
						var target = m_targets [i].Actor;
						m_targetings [i].TargetPosition = target.ArdourBowTargeting ? target.ArdourBowTargeting.position : target.MainWeaponHitCollider.Bounds.center;
					}
					// Hides markers beyond the current count. For example, when targets drop from
					// 3 to 2, marker 2 is hidden.
					for (int i = m_targetCount; i < m_targets.Length; i++)
					{
						m_targetings [i].Hide ();
					}
				}
			}
			if (IsAttacking && !m_projectileThrowed)
			{
				// All arrows are thrown in one frame. m_targetIndex must point at the arrow's
				// target while ThrowProjectile runs, because InitializeProjectile reads it.
				while (m_targetIndex < m_targetCount)
				{
					m_targetings [m_targetIndex].Hide ();
					ThrowProjectile (m_targetIndex, 0);
					m_targetIndex++;
				}
				m_targetIndex = 0;
				m_targetCount = 0;
				m_projectileThrowed = true;
			}
		}
        public override void InitializeProjectile(Projectile projectile,float timeElapsedSinceThrow,int index)
		{
			var arrow = projectile as ArdourChargedBowProjectile;
			arrow.Position = this.Position;
			// Spreads the angles evenly. For example, with 3 targets and a maximum of 45, indexes
			// 0, 1 and 2 get -45°, 0° and 45°. A single target uses t 0.5, which gives 0°.
			var angle = Mathf.LerpAngle (-ProjectileMaxAngle, ProjectileMaxAngle, m_targetCount == 1 ? .5f : (float)m_targetIndex / (m_targetCount - 1)) * Mathf.Deg2Rad;
			// x is mirrored when facing left, so 45° gives about (-0.71, 0.71).
			arrow.Direction = new Vector3 (LookingToTheRight ? Mathf.Cos (angle) : -Mathf.Cos (angle), Mathf.Sin (angle), 0);
            var target = m_targets[m_targetIndex];
			arrow.Target = target.Actor;
            arrow.TargetCollider = target;
		}

        void onAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            var attackPreparationStartEvent = (AttackPreparationStartEvent)args.Event;
            if (attackPreparationStartEvent.Weapon == this)
            {
				m_projectileThrowed = false;
				for (int i = 0; i < m_targets.Length; i++)
				{
					m_targets [i] = null;
				}
            }
        }

		void onAttackPreparationEndEventHandler (PankapuEventArgs args)
		{
			var attackPreparationEndEvent = (AttackPreparationEndEvent)args.Event;
			// m_targetings stays null until the first preparation frame. Only a cancelled
			// preparation hides all markers here; on attack, markers are hidden one by one as
			// arrows are thrown.
			if (attackPreparationEndEvent.Weapon == this && attackPreparationEndEvent.PreparationCanceled && m_targetings != null)
			{
				for (int i = 0; i < m_targets.Length; i++)
				{
					m_targetings [i].Hide ();
				}
			}
		}

		#endregion
	}
}
