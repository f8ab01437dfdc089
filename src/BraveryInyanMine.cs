/*
 * A mine projectile flies to a target point, bobs there until its attack ends, and chains its end
 * of attack to the other mines of the same throw. While flying, RunImpl eases Position toward
 * TargetPosition each frame. Within 0.05 units it switches to a sine float around the reached
 * local position, using the random amplitudes and phase speeds picked in Initialize. Each mine
 * listens for AttackEnd, and when another mine with the same owner and Group ends, it waits a
 * distance-scaled delay and then ends itself. On impact the mine hides its body and plays its
 * sound and explosion effect, and the object deactivates when that effect raises Disabled.
 */
using Pankapu.Helper;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Pankapu
{
	public class BraveryInyanMine : Projectile
	{
		[Header("Display")]
		public GameObject Body;
		public ParticleSystemController ExplosionFX;
		public FMODUnity.StudioEventEmitter ExplosionEmitter;

		public float Speed { get; set; }
		public Vector3 TargetPosition { get; set; }
		public int Group { get; set; }
		
		/// <summary>
		/// False while the mine flies to TargetPosition, and true once it has arrived and is
		/// bobbing.
		/// </summary>
		private bool m_float;
		protected Vector3 m_floatStartPosition;
		protected Vector2 m_offset;
		protected float m_currentXPhase;
		protected float m_currentYPhase;
		protected float m_xPhaseSpeed;
		protected float m_yPhaseSpeed;
		
		/// <summary>
		/// Tracks the AttackEnd subscription so that removeListener, which is reached from several
		/// paths, unsubscribes only once.
		/// </summary>
		private bool m_hasListener;
		private bool m_endAttackTimerEnabled;
		private float m_endAttackTimer;
		private float m_endAttackTimerDuration;

		[Header("Chain")]
		public float ChainMaxDelay = 0.5f;
		public float ChainMaxDistance = 1f;
		public Vector2 MinOffset = new Vector2(0.05f, 0.05f);
		public Vector2 MaxOffset = new Vector2(0.2f, 0.2f);
		public float MinPhaseSpeed = 1f;
		public float MaxPhaseSpeed = 2f;
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Body = null;
			ExplosionFX = null;
			ExplosionEmitter = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_hasListener = true;
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			removeListener();
		}
		private void removeListener()
		{
			if (m_hasListener)
			{
				m_hasListener = false;
				EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			m_endAttackTimerEnabled = false;
			m_endAttackTimer = 0f;
			m_endAttackTimerDuration = 0f;

			m_float = false;
			// Each mine gets its own bob amplitude and speeds, so the mines of one throw do not
			// move in step.
			m_offset = new Vector2(Random.Range(MinOffset.x, MaxOffset.x), Random.Range(MinOffset.y, MaxOffset.y));
			m_xPhaseSpeed = Random.Range(MinPhaseSpeed, MaxPhaseSpeed);
			m_yPhaseSpeed = Random.Range(MinPhaseSpeed, MaxPhaseSpeed);

			Body.SetActive(true);
		}
		public override void RunImpl(float deltaTime)
		{
			if (m_endAttackTimerEnabled)
			{
				m_endAttackTimer += deltaTime;
				if (m_endAttackTimer > m_endAttackTimerDuration)
				{
					EndAttack();
					m_endAttackTimerEnabled = false;
				}
			}

			if (IsAttacking)
			{
				if (m_float)
				{
					m_currentXPhase += m_xPhaseSpeed * deltaTime;
					m_currentYPhase += m_yPhaseSpeed * deltaTime;
					LocalPosition = m_floatStartPosition + new Vector3(Mathf.Sin(m_currentXPhase) * m_offset.x, Mathf.Sin(m_currentYPhase) * m_offset.y);
				}
				else
				{
					// Lerping by deltaTime*Speed covers a fixed fraction of the remaining gap each
					// frame. With Speed 10 and a 0.02 s frame that is 20%, so the mine slows near
					// the target and never lands exactly on it, which is why the 0.05 threshold is
					// used.
					Position = Vector3.Lerp(Position, TargetPosition, deltaTime * Speed);
					if (Vector3.Distance(Position, TargetPosition) < 0.05f)
					{
						m_float = true;
						// The float is anchored to the local position, so it stays relative to the
						// parent.
						m_floatStartPosition = LocalPosition;
					}
				}
			}
		}
		

		protected override void impactImpl()
		{
			// Once it has exploded, this mine no longer reacts to other mines ending.
			removeListener();
			ExplosionEmitter.Play();
			Body.SetActive(false);
			ExplosionFX.Disabled += OnExplosionFXDisabledEventHandler;
			ExplosionFX.gameObject.SetActive(true);
		}

		private void OnExplosionFXDisabledEventHandler(object sender, EventArgs e)
		{
			ExplosionFX.Disabled -= OnExplosionFXDisabledEventHandler;
			gameObject.SetActive(false);
		}
		
		
		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent evt = args.Event as AttackEndEvent;

			if (this != evt.Weapon
				&& evt.Weapon.Owner == Owner
				&& evt.Weapon.WeaponID == EWeaponID.BraveryInyanMine)
			{
				BraveryInyanMine mine = evt.Weapon as BraveryInyanMine;
				
				if (mine.Group == Group)
				{
					m_endAttackTimerEnabled = true;
					m_endAttackTimer = 0f;
					// The delay is distance over ChainMaxDistance, capped at 1, times
					// ChainMaxDelay. With the defaults, a mine 0.4 units away ends after 0.2 s,
					// and any mine 1 unit or farther away ends after 0.5 s.
					m_endAttackTimerDuration = Mathf.Min(1f, Vector3.Distance(evt.Weapon.Position, Position) / ChainMaxDistance) * ChainMaxDelay;
					// Unsubscribing after the first trigger keeps later mines from restarting the
					// timer.
					removeListener();
				}
			}
		}
	}
}
