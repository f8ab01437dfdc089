/*
 * Holds a sorting order and a renderer list, and clears the list when destroyed.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class ItopiaSortingOrderHelper : MonoBehaviour 
	{
		public int SortingOrder;
		public Renderer[] Renderers;
		
		private const int SPACE = 5;

		void OnDestroy()
		{
			Renderers = null;
		}
	}
}
