/*
 * Adds a public weapon field to the Magmato actor's partial class.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;

namespace Pankapu
{
    public partial class Magmato : MovableActor
    {
        public AbstractWeapon Weapon;
    }
}
