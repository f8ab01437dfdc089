/*
 * Plays the hand's sounds from game events. The laser ray emitter starts with its "End" parameter
 * at 0 when the laser weapon activates. When the laser's attack ends, the parameter is set to 1
 * and the emitter is not stopped. The stomp impact emitter plays whenever this actor gets a new
 * ground, not only at the end of a stomp. Handlers are registered in OnEnable and removed in
 * OnDisable.
 */
using FMODUnity;

namespace Pankapu
{
	public class IketomiHandSoundManager : EnemySoundManager<IketomiHand>
	{
		// Ref.
		public StudioEventEmitter RayEmitter;
		public StudioEventEmitter StompImpactEmitter;

		// Paras.
		public const string PARAM_NAME_END = "End";

		protected override void OnDestroy()
		{
			base.OnDestroy();

			RayEmitter = null;
			StompImpactEmitter = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Condition, onWeaponActivationEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Condition, onWeaponActivationEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
		}

		private void onWeaponActivationEventHandler(PankapuEventArgs args)
		{
			WeaponActivationEvent ev = args.Event as WeaponActivationEvent;
			if (ev.Weapon == Actor.CircleProjectileLaser)
			{
				// "End" is reset to 0 before playing, so a 1 left from the last attack end doesn't
				// carry into the new ray.
				RayEmitter.SetParameter(PARAM_NAME_END, 0f);
				RayEmitter.Play();
			}
		}

		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent ev = args.Event as AttackEndEvent;
			if (ev.Weapon == Actor.CircleProjectileLaser)
			{
				// Only the parameter changes here. What the sound does with it is defined by the
				// event itself.
				RayEmitter.SetParameter(PARAM_NAME_END, 1f);
			}
		}

		private void onGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent ev = args.Event as GroundChangeEvent;
			if (Actor.Equals(ev.Target))
			{
				// A ground change without a new ground, such as leaving it, plays nothing.
				if (ev.NewGround)
				{
					StompImpactEmitter.Play();
				}
			}
		}
	}
}
