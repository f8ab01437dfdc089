/*
 * Pooled instant action that passes a shake amount and duration to Target on start. Duration here
 * is the shake's length, not a running time for the action, which is instant.
 */
using UnityEngine;

namespace Pankapu
{
    public class CameraShakeAction : PooledAbstractAction
    {
        public CameraShakeAction()
        {            
        }

        public override EActionType Type
        {
            get { return EActionType.CameraShake; }
        }

        public override bool IsInstant
        {
            get { return true; }
        }

        public GameCamera Target { get; set; }

        public Vector2 Amount { get; set; }
        
        public float Duration { get; set; }

        /// <summary>
        /// Resets to no target and a zero shake so a reused instance does not repeat the previous
        /// shake.
        /// </summary>
        public override void InitializeVars()
        {
            Target = null;
            Amount = Vector2.zero;
            Duration = 0;
        }

        protected override void StartImpl()
        {
            base.StartImpl();

            Target.ShakeShakeShake(Amount, Duration);            
        }
    }
}
