/*
 * A downward slam attack that overrides the owner's vertical movement on attack start and reacts
 * when the owner lands. Landing is caught through GroundChange while the collider is active. It
 * flags the collider for deactivation in the next Run, stops the override, shakes the camera and
 * sets the sound's end parameter. It then fires the Inyan crystal thrower if that object is
 * active, and spawns Suwata brambles if a Suwata nebula is equipped for Bravery. The attack ends
 * there only if the new ground caused a jump, and AttackEnd stops the override if it is still
 * running.
 */
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
	public class BraveryRodeoWeapon : HittingWeapon
	{
		public BraveryAegis Aegis;
		public GravityActorMovementBehaviour Behaviour;

		public FMODUnity.StudioEventEmitter Emitter;
		public const string PARAM_NAME_END = "end";

		[Header("Inyan")]
		public BraveryInyanRodeoCrystalThrower InyanCrystalThrower;

		[Header("Suwata")]
		public float SuwataRelativeDamages = 1f;
		public float FirstBrambleOffset = 2f;
		public float DistanceBetweenBramble = 1f;
		public int BrambleCount = 3;
		public float BrambleDelay = 0.1f;
		public float BrambleMinSizeFactor = 0.75f;

		private SuwataBrambleManager.SpawnInfo[] m_suwataBrambles;

		/// <summary>
		/// Set on landing so the collider is turned off in the next Run rather than inside the
		/// event handler.
		/// </summary>
		private bool m_disable;
		/// <summary>
		/// True while the vertical override started here is running, so that AttackEnd stops it
		/// only once.
		/// </summary>
		private bool m_behaviourMovement;


		protected override void OnDestroy()
		{
			base.OnDestroy();
			Aegis = null;
			Behaviour = null;
			Emitter = null;
			InyanCrystalThrower = null;
			m_suwataBrambles = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
		}
		
		public override void Run()
		{
			base.Run();

			if (m_disable)
			{
				Desactivate();
				m_disable = false;
			}
		}

		private void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent evt = args.Event as AttackStartEvent;
			if (evt.Weapon == this)
			{
				Behaviour.StartOverrideVerticalMovement(0f, -30f, 0.5f, true, Pankapu.Helper.Math.EEasingType.CubicOut);
				m_behaviourMovement = true;
				// The end parameter is reset to 0 for each slam and set to 1 on landing.
				Emitter.SetParameter(PARAM_NAME_END, 0f);
				Emitter.Play();
			}
		}
		private void OnAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent evt = args.Event as AttackEndEvent;
			if (evt.Weapon == this)
			{
				if (m_behaviourMovement)
				{
					Behaviour.StopOverrideVerticalMovement();
					m_behaviourMovement = false;
				}
			}
		}
		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent evt = args.Event as GroundChangeEvent;
			// Reacts only to the owner landing while this weapon's collider is active.
			if (IsActivated && evt.Target.Equals(Owner) && Owner.IsGrounded)
			{
				m_disable = true;
				Behaviour.StopOverrideVerticalMovement();
				m_behaviourMovement = false;
				InSceneSingleton<GameManager>.Singleton.MainCamera.ShakeShakeShake(new Vector2(0, 0.15f), 0.2f);
				Emitter.SetParameter(PARAM_NAME_END, 1f);

				// Call Inyan throw
				if (InyanCrystalThrower.gameObject.activeSelf)
					InyanCrystalThrower.StartAttack();

				// Call Suwata spawn
				NebulaData suwataNebula = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(EAegisType.Bravery));
				if (suwataNebula && suwataNebula.Group == NebulaData.ENabulaGroup.Suwata)
				{
					int c = BrambleCount * 2;
					// The buffer holds one left and one right bramble per step. It is allocated
					// once and then reused, and it keeps its first size.
					if (m_suwataBrambles == null)
					{
						m_suwataBrambles = new SuwataBrambleManager.SpawnInfo[c];
					}
					// Damage is the source's relative value scaled by SuwataRelativeDamages and
					// rounded to an integer.
					int damages = Mathf.RoundToInt(RelativeDamagesSource.Value * SuwataRelativeDamages);
					for (int i = 0, index = 0; i < BrambleCount; i++)
					{
						// Pair i sits (i+1)*DistanceBetweenBramble to each side and starts
						// i*BrambleDelay later, so the defaults place pairs at 1, 2 and 3 units at
						// 0, 0.1 and 0.2 s.
						float delay = i * BrambleDelay;
						float offset = (i + 1) * DistanceBetweenBramble;
						// Size grows linearly from BrambleMinSizeFactor at the first pair to 1 at
						// the last. With 3 brambles and 0.75, the factors are 0.75, 0.875 and 1.
						float sizeFactor = BrambleMinSizeFactor + (i / (float)(BrambleCount - 1)) * (1 - BrambleMinSizeFactor);

						m_suwataBrambles[index++] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.ToLeft, delay, new Vector3(Position.x - offset, Position.y), sizeFactor, damages, Owner, EAegisType.Bravery, this);
						m_suwataBrambles[index++] = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.ToRight, delay, new Vector3(Position.x + offset, Position.y), sizeFactor, damages, Owner, EAegisType.Bravery, this);
					}
					SuwataBrambleManager.Singleton.SpawnOnGround(Owner.GroundCollider, Owner.Ground, Position, m_suwataBrambles);
				}

				// End of attack
				if (evt.NewGroundCauseJump)
					EndAttack();
			}
		}
	}
}
