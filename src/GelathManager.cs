/*
 * Actor manager for Gelath; Gelato spawns its clones through this type's singleton.
 */
#region using directives

using UnityEngine;

#endregion

namespace Pankapu
{
public class GelathManager : ActorManager<GelathManager>
{    
}
}
