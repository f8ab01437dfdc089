/*
 * Air variant of FaithBaseWeapon that adds no behaviour of its own and exists as a separate type.
 */
using Pankapu.Helper;

namespace Pankapu
{
	public class FaithBaseAirWeapon : FaithBaseWeapon
	{ }
}
