/*
 * Actor manager for Gelato; spawning and pooling come from ActorManager.
 */
#region using directives

using UnityEngine;

#endregion

namespace Pankapu
{
public class GelatoManager : ActorManager<GelatoManager>
{    
}
}
