/*
 * Instant pooled action that packs the weapon, the actor sending it back and the to-thrower flag
 * into one ProjectileSendBackEvent, which it adds to its start events.
 */
namespace Pankapu
{
	/// <summary>
	/// SendBackSource sends the projectile Weapon back, to its thrower when
	/// SendBackToSender.
	/// </summary>
	public class ProjectileSendBackAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private ProjectileSendBackEvent m_startEvent = new ProjectileSendBackEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.ProjectileSendBack; } }
		public override bool IsInstant { get { return true; } }

		public Actor SendBackSource { get; set; }
		public AbstractWeapon Weapon { get; set; }
		public bool SendBackToSender { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public ProjectileSendBackAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			// Clears the three inputs so values from an earlier use do not carry over; the flag
			// goes back to false.
			SendBackSource = null;
			Weapon = null;
			SendBackToSender = false;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// The same event object, made once with the action, is refilled here each time, so it
			// holds the latest values.
			m_startEvent.Weapon = Weapon;
			m_startEvent.SendBackSource = SendBackSource;
			m_startEvent.SendBackToSender = SendBackToSender;

			StartEvents.Add(m_startEvent);
		}
	}
}
