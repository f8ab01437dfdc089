/*
 * A pooled, instant action that copies a checkpoint, the actor activating it and a life-gain flag
 * into one reused start event. The action does nothing else; the work is left to whoever handles
 * that event.
 */
namespace Pankapu
{
	public class CheckpointActivateAction : PooledAbstractAction
	{
		private CheckpointActivateEvent m_event = new CheckpointActivateEvent();

		public override EActionType Type { get { return EActionType.CheckpointActivate; } }
		public override bool IsInstant { get { return true; } }

		public Checkpoint Target { get; set; }
		public Actor Activator { get; set;}
		public bool LifeGainAllowed { get; set; }

		public override void InitializeVars()
		{
			Target = null;
			Activator = null;
			// After a reset the life-gain flag defaults to true, while both references are
			// cleared.
			LifeGainAllowed = true;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();
			m_event.Checkpoint = Target;
			m_event.Activator = Activator;
			m_event.LifeGainAllowed = LifeGainAllowed;
			StartEvents.Add(m_event);
		}
	}
}
