/*
 * Trigger that turns on a linked ActivableLight when the main character enters while the required
 * key object has been caught. It sets the light's countdown, restarts the particle effect, and
 * plays a sound and an animation, then ignores further entries for half a second.
 */
using UnityEngine;

namespace Pankapu
{
	public class LightActivator : GameElement
	{
		public KeyObjectData KeyObjectNeeded;
		public Animator Animator;
		public float Timer = 10;
		public ActivableLight Light;
		public ParticleSystem ActivatedFX;
		public FMODUnity.StudioEventEmitter SoundEmitter;
		private bool m_betweenTriggerTimerEnabled;
		private float m_betweenTriggerTimer;

        public override void Run()
        {
            base.Run();

			if (m_betweenTriggerTimerEnabled)
			{
				m_betweenTriggerTimer += Time.deltaTime;
				// Cooldown of 0.5 seconds before another entry can activate the light.
				if (m_betweenTriggerTimer > 0.5f)
				{
					m_betweenTriggerTimerEnabled = false;
				}
			}
		}

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (!triggerEnterEnabled)
            {
                return;
            }

            Actor actor;
            // All four checks must pass: key object caught, collider resolves to an Actor, that
            // Actor is the main character, and no cooldown is running.
            if (GameDataManager.Singleton.HasCaughtKeyObject(KeyObjectNeeded)
                && Helper.ColliderUtils.TryGetPositionCollider(collider, out actor)
                && actor.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter)
                && !m_betweenTriggerTimerEnabled)
            {
                ActivateLight();
            }
        }

		private void ActivateLight()
		{
			// Timer is assigned before LightIsOn because the setter reads it to decide on the
			// countdown; activating a light that is already on restarts its countdown.
			Light.Timer = Timer;
			Light.LightIsOn = true;
            // Clear and Stop before Play make the effect restart from the beginning even if it is
            // still playing.
            ActivatedFX.Clear();
            ActivatedFX.Stop();
			ActivatedFX.Play();

			m_betweenTriggerTimer = 0f;
			m_betweenTriggerTimerEnabled = true;
			SoundEmitter.Play();
			Animator.Play("LightActivatorEnabled");
		}
	}
}
