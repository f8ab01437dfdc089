using System;
using UnityEngine;

using Object = UnityEngine.Object;

namespace Pankapu
{
    /// <summary>
    /// Enemy actor whose behaviour lives in MagmatoController; only the weapon is set here.
    /// </summary>
    public class Magmato : MovableActor
    {
        public AbstractWeapon Weapon;

        public override EActorType ActorType
        {
            get
            {
                return EActorType.Enemy;
            }
        }

        public override EActorID ActorID
        {
            get
            {
                return EActorID.MAGMATO;
            }
        }

    }
}
