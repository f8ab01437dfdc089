/*
 * Unity PropertyAttribute holding an optional enum name, set by the one-argument constructor.
 */
using UnityEngine;

namespace Pankapu
{
	public class EnumFlagAttribute : PropertyAttribute
	{
		public string enumName;

		public EnumFlagAttribute()
		{}

		public EnumFlagAttribute(string name)
		{
			enumName = name;
		}
	}
}
