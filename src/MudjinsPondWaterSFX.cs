/*
 * Sets a 0-to-1 water parameter on a sound emitter from how close the player's bottom edge is to
 * the bottom of the camera view. The player is found once, at Start.
 */
using UnityEngine;

namespace Pankapu
{
public class MudjinsPondWaterSFX : MonoBehaviour
{
    public const string  PARAMETER_NAME = "water";

    public float MaxDistance = 10f;
    public FMODUnity.StudioEventEmitter Emitter;

    private Transform AnimaTransform;

    private void Start()
    {
        Anima anima = FindObjectOfType<Anima>();
        if (anima)
        {
            AnimaTransform = anima.MeshTransform;
        }
    }

    private void OnDestroy()
    {
        Emitter = null;
        AnimaTransform = null;
    }

    private void Update()
    {
        if (AnimaTransform && InSceneSingleton<GameManager>.Singleton.MainCamera)
        {
            GameCamera gameCamera = InSceneSingleton<GameManager>.Singleton.MainCamera;
            // The player's bottom edge minus the bottom of the view, clamped at 0; e.g. player
            // bottom at 8 and view bottom at 5 gives 3.
            float distance = Mathf.Max(0f, (AnimaTransform.position.y - Mathf.Abs(AnimaTransform.localScale.y) * 0.5f) - (gameCamera.Position.y - gameCamera.Camera.orthographicSize));
            // Continuing the example, MaxDistance 10 gives 0.7; the value is 1 at or below the
            // view bottom and 0 from MaxDistance upward.
            float parameterValue = 1f - Mathf.Min(1f, distance / MaxDistance);
            Emitter.SetParameter(PARAMETER_NAME, parameterValue);
        }
    }
}
}
