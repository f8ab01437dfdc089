/*
 * When its weapon's attack starts, shuffles vertical ray items between projectile platform x
 * positions for a short time, then snaps them to fixed targets. AttackStart sets the items to
 * TargetPositions and starts the shuffle. Run reshuffles every RandomTick seconds until
 * RandomDuration passes, then restores the targets. WeaponActivation restores them again and hides
 * any FollowingTrackPlatform under the targets.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
	public class GangreynBossVerticalRay : GameElement
	{
		public AbstractWeapon Weapon;
		public Transform[] Items;
		public List<Transform> TargetPositions;
		public List<int> IndexHistory = new List<int>();
		public float RandomDuration = .5f;
		public float RandomTick = .1f;
		public GangreynBossController Controller;
		private List<int> m_positions = new List<int>();
		private List<int> m_previousPositions = new List<int>();
		private bool m_randomEnabled;
		private float m_randomTimer;
		private float m_randomTimerTick;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Weapon = null;
			Items = null;
			TargetPositions = null;
			IndexHistory = null;
			Controller = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, onWeaponActivationEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, onWeaponActivationEventHandler);
		}

		public override void Run()
		{
			base.Run();

			if (m_randomEnabled)
			{
				m_randomTimer += Time.deltaTime;
				m_randomTimerTick += Time.deltaTime;

				// The shuffle ends on the frame the timer reaches RandomDuration, and that frame
				// restores the targets instead of shuffling.
				m_randomEnabled = m_randomTimer < RandomDuration;

				if (m_randomEnabled)
				{
					if (m_randomTimerTick > RandomTick)
					{
						randomPosition();
						// Subtracting keeps the overshoot: with RandomTick .1, a tick that reaches
						// .12 shuffles and carries .02 into the next tick.
						m_randomTimerTick -= RandomTick;
					}
				}
				else
				{
					setPositions();
				}
			}
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as AttackStartEvent;
			if (evt.Weapon == Weapon)
			{
				setPositions();
				m_randomEnabled = true;
				m_randomTimer = 0f;
				m_randomTimerTick = 0f;
			}
		}

		private void onWeaponActivationEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as WeaponActivationEvent;
			if (evt.Weapon == Weapon)
			{
				// Reset positions
				setPositions();

				// Hide all the platform
				for (var i = 0; i < TargetPositions.Count; i++)
				{
					var followingPlatform = TargetPositions[i].GetComponentInChildren<FollowingTrackPlatform>();
					if (followingPlatform)
					{
						followingPlatform.gameObject.SetActive(false);
					}
				}
			}
		}

		private void randomPosition()
		{
			m_positions.Clear();

			for (int i = 0; i < Items.Length; i++)
			{
				var item = Items[i];
				var position = item.position;
				int randomIndex;
				do
				{
					// Redraws only while the index is both already used in this round and used in
					// the previous round. Only the x coordinate of each item changes.
					randomIndex = Random.Range(0, Controller.ProjectilePlatforms.Length);
				} while (m_positions.Contains(randomIndex) && m_previousPositions.Contains(randomIndex));
				position.x = Controller.ProjectilePlatforms[randomIndex].Position.x;

				item.position = position;
				m_positions.Add(randomIndex);
			}

			m_previousPositions.Clear();
			m_previousPositions.AddRange(m_positions);
		}

		private void setPositions()
		{
			for (var i = 0; i < Items.Length; i++)
			{
				var item = Items[i];
				var position = item.position;
				// Items[i] pairs with TargetPositions[i], so TargetPositions needs at least as
				// many entries as Items.
				position.x = TargetPositions[i].position.x;
				item.position = position;
			}
		}
	}
}
