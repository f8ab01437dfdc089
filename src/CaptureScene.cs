/*
 * Empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Pankapu
{
	public class CaptureScene : MonoBehaviour
	{
		
	}
}
