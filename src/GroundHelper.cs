/*
 * Holds the ground-contact state of one grounded element and announces each change of ground.
 * SetGround stores the slope, slope gravity direction, collider and origin flag before assigning
 * Ground, so the setter and the action it starts see the new values. The Ground setter ignores
 * repeats, refreshes the type flags from a GroundType component when the new ground is non-null,
 * and then starts a pooled GroundChangeAction that carries the previous and new ground.
 */
using UnityEngine;

namespace Pankapu
{
	public class GroundHelper
	{
		private GameObject m_ground;
		private bool m_fromAnotherGround;
		private IGroundedGameElement m_linkedGameElement;

		public GroundHelper(IGroundedGameElement pLinkedGameElement)
		{
			// Time.frameCount is never negative, so FromSpawnFrame stays false until SpawnFrame is
			// set.
			this.SpawnFrame = -1;
			this.m_linkedGameElement = pLinkedGameElement;
		}

		public GameObject Ground
		{
			get
			{
				return this.m_ground;
			}
			set
			{
				// Assigning the current ground again starts no action.
				if (this.m_ground == value)
				{
					return;
				}

				GameObject lastGround = this.m_ground;
				this.m_ground = value;
				// On null, the type flags keep their previous values; only the action reports the
				// loss.
				if (this.m_ground)
				{
					GroundType groundType = this.m_ground.GetComponent<GroundType>();
					if (groundType)
					{
						this.GroundType = groundType.ID;
						this.IntangibleGround = this.m_linkedGameElement.IntangibleGroundAllowed && groundType.Intangible;
						this.FakeGround = groundType.FakeGround;
						this.FakeGroundIsLethal = groundType.FakeGroundIsLethal;
					}
					else
					{
						this.GroundType = Pankapu.GroundType.EID.Undefined;
						this.IntangibleGround = false;
						this.FakeGround = false;
					}
				}

				// send the event
				GroundChangeAction action = ActionPool<GroundChangeAction>.GetAction();
				action.Target = m_linkedGameElement;
				action.PreviousGround = lastGround;
				action.NewGround = this.m_ground;
				// True only when the change happens on the frame stored in SpawnFrame.
				action.FromSpawnFrame = SpawnFrame == Time.frameCount;
				action.FromAnotherGround = m_fromAnotherGround;
				action.Start();
			}
		}

		public bool IntangibleGround { get; set; }
		public bool FakeGround { get; set; }
		public bool FakeGroundIsLethal { get; set; }
		public GroundType.EID GroundType { get; set; }
		public Collider2D GroundCollider { get; set; }
		public float GroundSlope { get; set; }
		public Vector2 GroundSlopeGravityDirection { get; set; }
		public int SpawnFrame { get; set; }

		/// <summary>
		/// Goes through the setter, so clearing a non-null ground also starts a GroundChangeAction.
		/// </summary>
		public void ClearGround() { this.Ground = null; }

		public void SetGround(GameObject ground, Collider2D groundCollider, float groundSlope, Vector2 groundSlopeGravityDirection, bool fromAnotherGround = false)
		{
			this.GroundSlope = groundSlope;
			this.GroundSlopeGravityDirection = groundSlopeGravityDirection;
			this.GroundCollider = groundCollider;
			this.m_fromAnotherGround = fromAnotherGround;
			this.Ground = ground;
		}
	}
}
