/*
 * Stores, in Awake, this object's world-space offset from the Ground object; it stays zero when
 * Ground is unset.
 */
using UnityEngine;

namespace Pankapu
{
  public class LinkedToGround : MonoBehaviour
  {
    public GameObject Ground;
    public Vector3 InitialPositionOffset { get; private set; }

    private void Awake()
    {
      if (Ground)
      {
        InitialPositionOffset = transform.position - Ground.transform.position;
      }
    }
  }
}
