// Stand-in for the Spine runtime for Unity (spine-unity): inspector attributes naming skeleton parts.
using UnityEngine;

namespace Spine.Unity
{
	public abstract class SpineAttributeBase : PropertyAttribute
	{
		public string dataField = "";
		public string startsWith = "";
	}

	public class SpineSlot : SpineAttributeBase
	{
		public SpineSlot(string startsWith = "", string dataField = "")
		{
			this.startsWith = startsWith;
			this.dataField = dataField;
		}
	}
}
