/*
 * Models a crystal-armoured enemy that takes damage only after a weapon flagged
 * BraveryCrystalDestructor has hit it. While the crystal is intact, lethal-zone life loss is
 * cancelled and every other weapon hit is blocked. The first destructor hit clears the flag and
 * lowers each collider to 0.8 units, resting on its base. Initialize restores full life, the
 * crystal and the collider shapes captured in Awake, so a reused actor starts whole again. When a
 * death despawn finishes, a kill by the main character increments the stat named by DeathVar.
 */
using UnityEngine;

namespace Pankapu
{

	public class CrystalGelath : MovableActor
	{
		[GameDataVar( GameDataVarList.Var.EType.Int )]
		public string DeathVar;

		public int LifePoints = 100;

		public override EActorType ActorType
		{
			get { return EActorType.Enemy; }
		}

		public override EActorID ActorID
		{
			get { return EActorID.CrystalGelath; }
		}

		public LifePointsFeature LifePointsFeature { get; protected set; }

		public BoxCollider2D[] Colliders;

		public override bool IsDead
		{
			// Dead at zero or below; life can fall below zero because the feature is set up with
			// int.MinValue.
			get { return LifePointsFeature.Value <= 0; }
		}

		private bool m_invulnerable = true;

		private Vector2[] m_initialColliderSizes;
		private Vector2[] m_initialColliderOffsets;

		protected override void Awake()
		{
			base.Awake();
			LifePointsFeature = new LifePointsFeature(this);
			// Captured once in Awake, before any hit can shrink them; the arrays run parallel to
			// Colliders by index.
			m_initialColliderSizes = new Vector2[Colliders.Length];
			m_initialColliderOffsets = new Vector2[Colliders.Length];
			for (int i = 0; i < Colliders.Length; i++)
			{
				m_initialColliderSizes[i] = Colliders[i].size;
				m_initialColliderOffsets[i] = Colliders[i].offset;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Colliders = null;
			LifePointsFeature.Uninitialize();
			LifePointsFeature = null;
		}

		protected override void Initialize()
		{
			LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
			// The crystal is restored on each Initialize, and the loop below undoes the shrink
			// applied by a destructor hit.
			m_invulnerable = true;
			for (int i = 0; i < Colliders.Length; i++)
			{
				Colliders[i].size = m_initialColliderSizes[i];
				Colliders[i].offset = m_initialColliderOffsets[i];
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Registered at the Invulnerability priority so that it can cancel a change through
			// IsCancelled.
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Invulnerability, OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Invulnerability, OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
		}

		private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent ev = args.Event as LifePointsChangeEvent;
			// Only lethal-zone damage is cancelled; life changes for other reasons pass even while
			// the crystal is intact.
			if (ev.Target.Equals(this) && ev.Reason == EFeatureChangeReason.LethalZone && m_invulnerable)
			{
				ev.IsCancelled = true;
			}
		}

		private void OnWeaponHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent ev = args.Event as WeaponHitEvent;
			if (ev.Target == this && m_invulnerable)
			{
				if (ev.Weapon.BraveryCrystalDestructor)
				{
					m_invulnerable = false;
					for (int i = 0; i < Colliders.Length; i++)
					{
						BoxCollider2D collider = Colliders[i];
						// For example, a collider 1.5 units tall becomes 0.8 tall, and the next
						// line sets its offset y to 0.4, so the box spans 0 to 0.8 from the
						// object's origin.
						collider.size = new Vector2(collider.size.x, 0.8f);
						collider.offset = new Vector2(collider.offset.x, collider.size.y / 2);
					}
				}
				else
				{
					// Non-destructor hits are blocked only while the crystal holds; once it
					// breaks, this handler lets every hit through.
					ev.IsBlocked = true;
				}
			}
		}

		protected override void despawnEndImpl(DespawnEndEvent e)
		{
			base.despawnEndImpl(e);
			if (IsDead)
			{
				LifePointsFeature.Uninitialize();
				// A missing source, or a kill by anyone other than the main character, leaves the
				// stat unchanged.
				if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
				{
					GameDataVarIncrementIntAction incrementStat = new GameDataVarIncrementIntAction(DeathVar, 1);
					incrementStat.Start();
				}
			}
		}
	}
}
