/*
 * A PlayMaker state action that deactivates each listed GameObject on entering the state, then
 * finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	[ActionCategory("GameObject")]
	public class DisableGameObjects : FsmStateAction
	{
		//---------------------------------------------------------------------
		#region Playmaker Variables
		public GameObject[] GameObjects;
		#endregion
		
		//---------------------------------------------------------------------
		#region Constructors
		public DisableGameObjects () : base()
		{

		}
		#endregion
		
		//---------------------------------------------------------------------
		public override void Reset ()
		{
			// Reset leaves a single slot to be filled in the inspector.
			GameObjects = new GameObject[1];
		}

		public override void OnEnter ()
		{
			for (int i=0; i<GameObjects.Length; i++) {
				GameObjects[i].SetActive(false);
			}

			Finish ();
		}
	}
}
