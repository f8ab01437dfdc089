/*
 * A moving projectile that disables itself after impact.
 */
using UnityEngine;

namespace Pankapu {
	public class FoxCircleThrowerProjectile:MovingProjectile {
		protected override void impactImpl() {
			base.impactImpl();

			this.disable();
		}
	}
}
