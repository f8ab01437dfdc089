/*
 * Throws SuwataSatellite projectiles around the aegis and hands each one its orbit settings and
 * the renderer it sorts against.
 */
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
	public class SuwataSatelliteThrower : ThrowingWeapon
	{
		public BraveryAegis Aegis;
		public Renderer AegisRenderer;
		public float Radius;
		public float VerticalOffset;
		public float VerticalPhaseMultiplier;
		public float Speed;
		public int BackSortingOrder;
		public int FrontSortingOrder;
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Aegis = null;
			AegisRenderer = null;
		}

		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			SuwataSatellite satellite = projectile as SuwataSatellite;
			satellite.Aegis = Aegis;
			satellite.AegisRenderer = AegisRenderer;
			// Spaces the satellites evenly around the orbit according to the combo's number of
			// throw timers. With 3 throws the starting angles are 0, 2.09 and 4.19 radians.
			satellite.Progress = m_projectilesThrowed.Count * (Mathf.PI * 2f / CurrentCombo.ThrowTimers.Length);
			satellite.Radius = Radius;
			satellite.VerticalOffset = VerticalOffset;
			satellite.VerticalPhaseMultiplier = VerticalPhaseMultiplier;
			satellite.Speed = Speed;
			
			// Places the satellite at once without the vertical tween, so it appears at its
			// starting point.
			satellite.UpdatePosition(false);
		}
	}
}
