using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Edits an int field as a choice among the sorting layers (editor only).
	/// </summary>
	public class SortingLayerAttribute : PropertyAttribute
	{
	}
}
