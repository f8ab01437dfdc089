/*
 * Declares the Steamloat manager; all behaviour comes from ActorManager.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Pankapu
{
    public class SteamloatManager
        : ActorManager<SteamloatManager>
    {
    }
}
