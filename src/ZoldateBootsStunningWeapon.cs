/*
 * Chooses the targets of the ZoldateBoots stomp. Only while the main camera sees the body does it
 * shake the camera and play the ground sound, and it adds the player only if the player is
 * grounded.
 */
using UnityEngine;
using System.Collections.Generic;
using Pankapu.Helper;

namespace Pankapu
{
    public class ZoldateBootsStunningWeapon : StunningWeapon
    {
        #region Inspector Variables

        public RendererVisibility BodyRenderer;

        public FMODUnity.StudioEventEmitter GroundSoundEmitter;

        #endregion


        protected override void OnDestroy()
        {
            base.OnDestroy();

            BodyRenderer = null;
            GroundSoundEmitter = null;
        }

        protected override void findTargets(ref List<Actor> targets)
        {
            if(BodyRenderer.IsVisibleByMainCamera)
            {
                InSceneSingleton<GameManager>.Singleton.MainCamera.ShakeShakeShake(Vector2.one, 0.25f, false, default(Vector2), Math.EEasingType.Linear);
                GroundSoundEmitter.Play();

                // A player who is in the air at this moment is left out of the target list.
                if(Player.Singleton.IsGrounded)
                {
                    targets.Add(Player.Singleton);
                }
            }
        }
    }
}
