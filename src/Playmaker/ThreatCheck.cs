/*
 * A PlayMaker action that holds its state while any threat is inside a rectangle around the owner
 * and finishes once none is found. Each update it gathers colliders on the Position and Projectile
 * layers in that area. It returns early on the first enemy actor or enemy projectile, so only a
 * pass with no threat reaches Finish.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Pankapu.Helper;

namespace Pankapu.Playmaker
{
	public class ThreatCheck : FsmStateAction
	{
		public Rect Area;
		public bool CheckActors;
		public bool CheckProjectiles;

		/// <summary>
		/// A reused buffer; colliders beyond its 400 slots in one query are not returned.
		/// </summary>
		private Collider2D[] m_colliders = new Collider2D[400];
		private Transform m_ownerTransform;

		public override void Reset()
		{
			base.Reset();
			Area = new Rect(-10.0f, -10.0f, 20.0f, 20.0f );
			CheckActors = true;
			CheckProjectiles = true;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			m_ownerTransform = Owner.GetComponent<Transform>();
			check();
		}
		public override void OnUpdate()
		{
			base.OnUpdate();
			check();
		}

		private void check()
		{
			Vector2 pos = m_ownerTransform.position;
			// Only care about the Position and Projectile layer
			int layerMask = (1 << LayerMask.NameToLayer("Position")) | 
							(1 << LayerMask.NameToLayer("Projectile"));
			// Area is relative to the owner: the default (-10, -10, 20, 20) with the owner at (3,
			// 1) covers (-7, -9) to (13, 11).
			int count = Physics2D.OverlapAreaNonAlloc(pos + Area.min, pos + Area.max, m_colliders, layerMask);
			for (int i = 0; i < count; ++i)
			{
				Collider2D foundCollider = m_colliders[i];
				if (CheckActors)
				{
					// Find if is an enemy actor
					Actor foundActor;
					ColliderUtils.TryGetPositionCollider<Actor>(foundCollider, out foundActor);
					if (foundActor && foundActor.ActorType == EActorType.Enemy)
					{
						// Actor is in game, despawning or not dead
						if (foundActor.IsInGame || foundActor.IsDespawning || 
						    !foundActor.IsDead)
						{
							return; // Threat found
						}
					}
				}
				if (CheckProjectiles)
				{
					// Find if currently is an enemy projectile
					var foundWeaponCollider = foundCollider.GetComponent<WeaponCollider>();
					if (foundWeaponCollider)
					{
						var foundWeapon = foundWeaponCollider.Weapon;
						if (foundWeapon.IsProjectile  && foundWeapon.Owner.ActorType == EActorType.Enemy)
						{
							return; // Threat found
						}
					}
				}
			}
			Finish();
		}
	}
}
