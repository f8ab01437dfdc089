/*
 * Throws one BraveryInyanMine for each entry of Positions on each attack, first ending any mines
 * left from the previous attack. A static counter tags each batch with a group number, so mines
 * only chain with their own batch.
 */
using Pankapu.Helper;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	public class BraveryInyanMineThrower : ThrowingWeapon
	{

		public Vector3[] Positions;
		public float Speed = 10f;

		private static int s_group = 0;
		private List<BraveryInyanMine> m_throwedMines = new List<BraveryInyanMine>();


		protected override void onAttackStartConditionImpl()
		{
			base.onAttackStartConditionImpl();
			for (int i = 0; i < m_throwedMines.Count; i++)
			{
				m_throwedMines[i].EndAttack();
			}
			m_throwedMines.Clear();
			for (int i = 0; i < Positions.Length; i++)
			{
				ThrowProjectile(i);
			}
			// The counter is incremented after all throws, so every mine in this batch carries the
			// same value. It is static and shared by every thrower.
			s_group++;
		}

		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			BraveryInyanMine mine = projectile as BraveryInyanMine;
			// The offset is picked by the count thrown so far, not by the index argument, and it
			// is turned into a world target through this weapon's transform.
			Vector3 pos = Positions[m_projectilesThrowed.Count];

			mine.Position = Position;
			mine.TargetPosition = CachedTransform.TransformPoint(new Vector3(pos.x, pos.y));
			mine.Speed = Speed;
			mine.Group = s_group;
			mine.CachedTransform.eulerAngles = Owner.CachedTransform.eulerAngles;
			m_throwedMines.Add(mine);
		}
	}
}
