using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Tells that Target left PreviousGround for NewGround.
	/// </summary>
	public class GroundChangeAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private GroundChangeEvent m_startEvent = new GroundChangeEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.GroundChange; } }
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

			StartEvents.Add(m_startEvent);
		}
	}
}
