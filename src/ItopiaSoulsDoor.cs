/*
 * Shows each of three masks only while its named boolean game-data variable is false, so a mask
 * disappears once its flag is set.
 */
using UnityEngine;

namespace Pankapu
{
	public class ItopiaSoulsDoor : MonoBehaviour
	{
		[GameDataVar(GameDataVarList.Var.EType.Bool)]
		public string BraveryVar;
		public GameObject BraveryMask;
		
		[GameDataVar(GameDataVarList.Var.EType.Bool)]
		public string ArdourVar;
		public GameObject ArdourMask;
		
		[GameDataVar(GameDataVarList.Var.EType.Bool)]
		public string FaithVar;
		public GameObject FaithMask;

		void OnDestroy()
		{
			BraveryMask = null;
			ArdourMask = null;
			FaithMask = null;
		}

		private void Start()
		{
			// The variables are read once at Start, so later changes to them do not update the
			// masks.
			BraveryMask.SetActive(!GameDataManager.Singleton.CurrentData.GetBoolVariable(BraveryVar));
			ArdourMask.SetActive(!GameDataManager.Singleton.CurrentData.GetBoolVariable(ArdourVar));
			FaithMask.SetActive(!GameDataManager.Singleton.CurrentData.GetBoolVariable(FaithVar));
		}
	}
}
