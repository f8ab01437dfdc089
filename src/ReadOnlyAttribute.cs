using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Shows a field in the inspector without letting it be edited (editor only).
	/// </summary>
	public class ReadOnlyAttribute : PropertyAttribute
	{
	}
}
