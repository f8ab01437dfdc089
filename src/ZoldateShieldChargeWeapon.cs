/*
 * A HittingWeapon subclass with an empty constructor and no added behaviour.
 */
using UnityEngine;

namespace Pankapu
{
	public class ZoldateShieldChargeWeapon : HittingWeapon
	{
		public ZoldateShieldChargeWeapon ()
		{
		}
	}
}
