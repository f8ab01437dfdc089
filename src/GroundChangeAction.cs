/*
 * A pooled, instant action that reports a grounded element's ground change and measures falls.
 * Each start copies its fields into one reused GroundChangeEvent and adds a fall distance from
 * fallDistance. That method uses a static table shared by every instance: a take-off, where
 * NewGround is null, stores the target's height, and the next landing reads it and removes it.
 * InitializeVars clears the fields so a pooled instance starts blank.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Tells that Target left PreviousGround for NewGround (null when it takes off). On a landing,
	/// FallDistance is the height lost since the target last took off.
	/// </summary>
	public class GroundChangeAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		/// <summary>
		/// Height of each target when it last left the ground.
		/// </summary>
		private static Dictionary<IGroundedGameElement, float> s_takeOffHeights = new Dictionary<IGroundedGameElement, float>();

		private GroundChangeEvent m_startEvent = new GroundChangeEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.GroundChange; } }
		/// <summary>
		/// Instant, so the action ends as soon as it has started.
		/// </summary>
		public override bool IsInstant { get { return true; } }

		public IGroundedGameElement Target { get; set; }
		public GameObject NewGround { get; set; }
		public GameObject PreviousGround { get; set; }
		public bool FromAnotherGround { get; set; }
		public bool FromSpawnFrame { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public GroundChangeAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			// Reset for pool reuse; the static take-off table is deliberately left untouched.
			Target = null;
			NewGround = null;
			PreviousGround = null;
			FromAnotherGround = false;
			FromSpawnFrame = false;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			m_startEvent.Target = Target;
			m_startEvent.NewGround = NewGround;
			m_startEvent.PreviousGround = PreviousGround;
			m_startEvent.FromAnotherGround = FromAnotherGround;
			m_startEvent.FromSpawnFrame = FromSpawnFrame;
			// Computed at start time, and it updates the shared take-off table, so each start
			// counts as one real ground change.
			m_startEvent.FallDistance = fallDistance();

			StartEvents.Add(m_startEvent);
		}

		//-------------------------------------------------------------------------
		private float fallDistance()
		{
			// With no target there is nothing to measure, and a null key would make the dictionary
			// throw.
			if (Target == null)
			{
				return 0f;
			}

			// World y is used, whatever the target's gravity direction.
			float height = Target.Position.y;
			if (NewGround == null)
			{
				// Overwrites any earlier take-off height, so the latest take-off wins.
				s_takeOffHeights[Target] = height;
				return 0f;
			}

			float takeOffHeight;
			// Example: a take-off at y 5 and a landing at y 2 gives 3; a landing at y 7 gives 0,
			// because a rise does not count as a fall.
			if (s_takeOffHeights.TryGetValue(Target, out takeOffHeight))
			{
				// Removed so that a later ground change with no take-off in between does not read
				// a stale height.
				s_takeOffHeights.Remove(Target);
				return Mathf.Max(0f, takeOffHeight - height);
			}
			// A landing with no recorded take-off, such as stepping from one ground straight onto
			// another, counts as no fall.
			return 0f;
		}
	}
}
