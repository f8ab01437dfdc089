/*
 * Plays a sound event when the player's ground changes to the given platform, listening for ground
 * changes only while this component is enabled.
 */
using UnityEngine;

namespace Pankapu
{
public class MudjinsPondPlatformSoundManager : MonoBehaviour
{
    public Ground Platform;
    public FMODUnity.StudioEventEmitter Emitter;

    private void OnDestroy()
    {
        Platform = null;
        Emitter = null;
    }

    private void OnEnable()
    {
        EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Indicator, OnGroundChangeEventHandler);
    }

    private void OnDisable()
    {
        EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Indicator, OnGroundChangeEventHandler);
    }

    private void OnGroundChangeEventHandler(PankapuEventArgs args)
    {
        GroundChangeEvent e = args.Event as GroundChangeEvent;
        // The event's NewGround is compared with the platform's GameObject, not with the Ground
        // component.
        if (e.NewGround == Platform.gameObject)
            Emitter.Play();
    }
}
}
