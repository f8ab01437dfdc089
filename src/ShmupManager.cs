/*
 * Declares the Shmup manager; all behaviour comes from ActorManager.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

namespace Pankapu
{
    public class ShmupManager
        : ActorManager<ShmupManager>
    {
    }
}
