/*
 * Drives a vertical UI gauge in LateUpdate. The player's y and the lava top's y are each mapped
 * from MinPosition..MaxPosition onto 0..1. Those fractions place the markers between StartPosition
 * and EndPosition and set the bar height.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
  public class MovingLavaCanvas : MonoBehaviour
  {
    public float MinPosition;
    public float MaxPosition;

    public Transform Pankapu;
    public Lava MovingLava;

    public RectTransform PankapuDisplay;
    public RectTransform LavaBarDisplay;
    public RectTransform MovingLavaDisplay;
    public RectTransform BackgroundDisplay;

    public RectTransform StartPosition;
    public RectTransform EndPosition;

    private void OnDestroy ()
    {
      Pankapu = null;
      MovingLava = null;
      PankapuDisplay = null;
      LavaBarDisplay = null;
      MovingLavaDisplay = null;
      BackgroundDisplay = null;
      StartPosition = null;
      EndPosition = null;
    }

    void LateUpdate ()
    {
      // Clamped fraction: MinPosition 0, MaxPosition 100 and a y of 25 give 0.25; outside the
      // range it stays at 0 or 1.
      var pos = Mathf.Max (0, Mathf.Min (1, (Pankapu.position.y - MinPosition) / (MaxPosition - MinPosition)));

      var newPosition = PankapuDisplay.position;
      newPosition.y = Mathf.Lerp (StartPosition.position.y, EndPosition.position.y, pos);

      PankapuDisplay.position = newPosition;

      // Adding half of Size.y to Position.y gives the lava top, matching how LavaSetPosition
      // places it.
      var lavaOffset = Mathf.Max(0, Mathf.Min(1, (MovingLava.Position.y + MovingLava.Size.y * 0.5f - MinPosition) / (MaxPosition - MinPosition)));

      var newSize = LavaBarDisplay.sizeDelta;
      newSize.y = (EndPosition.localPosition.y - StartPosition.localPosition.y) * lavaOffset;
      LavaBarDisplay.sizeDelta = newSize;

      var newPZLevelPosition = MovingLavaDisplay.position;
      newPZLevelPosition.y = Mathf.Lerp (StartPosition.position.y, EndPosition.position.y, lavaOffset);

      MovingLavaDisplay.position = newPZLevelPosition;
    }
  }
}
