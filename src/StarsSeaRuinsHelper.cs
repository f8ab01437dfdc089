/*
 * Holds a list of sprite renderers and a Ruins flag, and releases the list on destroy.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class StarsSeaRuinsHelper : MonoBehaviour
	{
		public SpriteRenderer[] Targets;
		public bool Ruins;

		private void OnDestroy()
		{
			Targets = null;
		}
	}
}
