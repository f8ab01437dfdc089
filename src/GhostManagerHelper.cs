/*
 * Edit-mode component that declares no members or behaviour of its own.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class GhostManagerHelper : MonoBehaviour 
	{

		
	}
}
