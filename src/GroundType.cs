/*
 * Holds inspector data for a ground: an ID plus intangible and fake-ground flags.
 */
using UnityEngine;

namespace Pankapu
{
	public class GroundType
		: MonoBehaviour
	{
		public enum EID
			: int
		{
			Undefined = 0,
		}

		public EID ID;
		public bool Intangible;
		public bool FakeGround;
		public bool FakeGroundIsLethal;
	}
}
