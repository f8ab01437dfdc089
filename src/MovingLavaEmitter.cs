/*
 * Each frame, sets the FMOD "Distance" parameter from how far the lava, raised by 30 units, lies
 * above the camera's bottom edge.
 */
using UnityEngine;

namespace Pankapu
{
  public class MovingLavaEmitter : MonoBehaviour
  {
    public const string DISTANCE = "Distance";
    public float MinOffset = -10f;
    public float MaxOffset = 10f;

    public Transform MovingLava;
    public FMODUnity.StudioEventEmitter Emitter;

    private void OnDestroy ()
    {
      MovingLava = null;
      Emitter = null;
    }

    void Update ()
    {
      var cam = InSceneSingleton<GameManager>.Singleton.MainCamera;
      var offset = MovingLava.position.y + 30f - (cam.Position.y - cam.Camera.orthographicSize);

      // Inverted and clamped: an offset of MinOffset gives 1, MaxOffset gives 0, and 0 with the
      // defaults gives 0.5.
      float value = 1f - (offset - MinOffset) / (MaxOffset - MinOffset);
      Emitter.SetParameter (DISTANCE, Mathf.Max (0, Mathf.Min (1, value)));
    }
  }
}
