using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Deactivates a life orb whose y rises above 17, which frees the one-orb limit enforced by
    /// GangreynBossLifeGenerator.
    /// </summary>
    public class GangreynBossOrbLife : GameElement
    {
        public override void Run()
        {
            base.Run();

            if (Position.y > 17)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
