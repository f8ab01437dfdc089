/*
 * A projectile that orbits its source weapon, swinging along a sine on x with a vertical bob, and
 * moves its renderers in front of or behind the aegis renderer as it goes round. While activated,
 * RunImpl advances Progress and calls UpdatePosition, and the thrower calls UpdatePosition once
 * without the tween to place it. When the source weapon starts another attack, the satellite ends
 * its own. On impact it hides its body and plays its explosion sound and effect, and it
 * deactivates when that effect raises Disabled.
 */
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
	public class SuwataSatellite : Projectile
	{
		public GameObject Body;
		public Renderer[] Renderers;
		public ParticleSystemController PopFX;
		public ParticleSystemController DestroyFX;
		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter PopEmitter;
		public FMODUnity.StudioEventEmitter ExplosionEmitter;

		public BraveryAegis Aegis { get; set; }
		public Renderer AegisRenderer { get; set; }
		public float Progress { get; set; }
		public float Radius { get; set; }
		public float VerticalOffset { get; set; }
		public float VerticalPhaseMultiplier { get; set; }
		public float Speed { get; set; }

		/// <summary>
		/// Holds the last vertical bob value, which the next UpdatePosition reads for its tweened
		/// correction.
		/// </summary>
		protected float m_verticalOffset;
		/// <summary>
		/// Whether the renderers currently sort in front of the aegis. Sorting orders are only
		/// rewritten when the side changes.
		/// </summary>
		protected bool m_frontedParticles;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Body = null;
			Renderers = null;
			PopFX = null;
			DestroyFX = null;
			PopEmitter = null;
			ExplosionEmitter = null;
			Aegis = null;
			AegisRenderer = null;
		}
		
		public override void Initialize()
		{
			base.Initialize();
			
			// The body and pop effect are switched off and on so that each initialization restarts
			// them, even if they were already active.
			Body.SetActive(false);
			Body.SetActive(true);
			PopFX.gameObject.SetActive(false);
			PopFX.gameObject.SetActive(true);
			
			m_frontedParticles = true;
			PopEmitter.Play();
		}

		protected override void Awake()
		{
			base.Awake();
			// Subscribed once in Awake for the object's whole life, unlike the dispatcher handler,
			// which follows enable and disable.
			DestroyFX.Disabled += onDestroyFXDisabled;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
		}
		

		protected override void impactImpl()
		{
			ExplosionEmitter.Play();
			Body.SetActive(false);
			DestroyFX.gameObject.SetActive(true);
		}

		private void onDestroyFXDisabled(object sender, System.EventArgs e)
		{
			gameObject.SetActive(false);
		}


		public override void RunImpl(float deltaTime)
		{
			if (IsActivated)
			{
				Progress += deltaTime * Speed;
				UpdatePosition(true);
			}
		}

		public void UpdatePosition(bool tween)
		{
			// Progress acts as an angle, where sin gives the side-to-side position and cos gives
			// the depth, with positive cos meaning in front.
			float sin = Mathf.Sin(Progress);
			float cos = Mathf.Cos(Progress);

			Vector3 localPos = Vector3.zero;

			// Horizontal
			localPos.x += sin * Radius;

			// Vertical
			if (tween)
			{
				// With a 0.02 s frame the lerp factor is 0.4, so y starts at 0.6 times the negated
				// previous offset before the new offset is added.
				localPos.y = Mathf.Lerp(-m_verticalOffset, 0f, Time.deltaTime * 20f);
			}
			else
			{
				localPos.y = 0f;
			}
			m_verticalOffset = Mathf.Sin(Progress * VerticalPhaseMultiplier) * VerticalOffset;
			localPos.y += m_verticalOffset;

			// Apply
			Position = SourceWeapon.CachedTransform.TransformPoint(localPos);
			EulerAngles = SourceWeapon.EulerAngles;

			// Front
			if (cos > 0f)
			{
				if (!m_frontedParticles)
				{
					for (int i = 0; i < Renderers.Length; i++)
					{
						Renderers[i].sortingOrder = AegisRenderer.sortingOrder + 1;
					}
					m_frontedParticles = true;
				}
			}
			// Back
			else
			{
				if (m_frontedParticles)
				{
					for (int i = 0; i < Renderers.Length; i++)
					{
						Renderers[i].sortingOrder = AegisRenderer.sortingOrder - 1;
					}
					m_frontedParticles = false;
				}
			}
		}
		
		private void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent evt = args.Event as AttackStartEvent;
			// Ends as soon as the source weapon starts any attack, so satellites from the previous
			// throw clear out.
			if (evt.Weapon == SourceWeapon)
			{
				EndAttack();
			}
		}
	}
}
