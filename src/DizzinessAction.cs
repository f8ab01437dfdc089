/*
 * A timed dizziness state for an actor. Its settings are copied into a reusable start event, and
 * all of them except push-back distance, push-back duration and attack cancel are copied into a
 * reusable end event. While running, it listens for throw starts and despawn starts and stops
 * early when either concerns its Target. The listeners are added in StartImpl and removed in
 * StopImpl, so the two must stay paired.
 */
namespace Pankapu
{
	public class DizzinessAction : TimedAction
	{
		//-------------------------------------------------------------------------
		private DizzinnessStartEvent m_dizzinessStartEvent = new DizzinnessStartEvent();
		private DizzinnessEndEvent m_dizzinessEndEvent = new DizzinnessEndEvent();
		
		//-------------------------------------------------------------------------
		
		#region Properties
		public override EActionType Type{ get { return EActionType.Dizziness; } }
		public override bool IsInstant{ get { return false; } }
		
		public Actor Target { get; set; }
		public GameElement Source { get; set; }
		public AbstractWeapon Weapon { get; set; }
		public EDizzinessReason Reason { get; set; }
		public bool CausePushBack { get; set; }
		public float PushBackDistance {get;set;}
		public float PushBackDuration {get;set;}
		public bool DisableActorHit { get; set; }
		public bool DisableGravity { get; set; }
		public bool CancelAttack { get;set;}
		#endregion
		
		//-------------------------------------------------------------------------
		
		#region Constructors
		public DizzinessAction ()
		{

		}
		#endregion
		
		//-------------------------------------------------------------------------
		public override void InitializeVars ()
		{
			Target = null;
			Source = null;
			Weapon = null;
			Reason = EDizzinessReason.Undefined;
			CausePushBack = false;
			// Dizziness disables actor hits and gravity by default, so callers must clear these
			// flags after InitializeVars to keep hits and gravity.
			DisableActorHit = true;
			DisableGravity = true;
			CancelAttack = false;
		}
		
		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();
			
			m_dizzinessStartEvent.Source = Source;
			m_dizzinessStartEvent.Weapon = Weapon;
			m_dizzinessStartEvent.Actor = Target;
			m_dizzinessStartEvent.Reason = Reason;
			m_dizzinessStartEvent.CausePushBack = CausePushBack;
			m_dizzinessStartEvent.PushBackDistance = PushBackDistance;
			m_dizzinessStartEvent.PushBackDuration = PushBackDuration;
			m_dizzinessStartEvent.DisableActorHit = DisableActorHit;
			m_dizzinessStartEvent.DisableGravity = DisableGravity;
			m_dizzinessStartEvent.CancelAttack = CancelAttack;
			
			StartEvents.Add (m_dizzinessStartEvent);
		}
		
		protected override void StartImpl ()
		{
			base.StartImpl ();

			// Throw start is watched at Indicator priority and despawn start at Condition
			// priority. StopImpl must remove each one with the same event type, priority and
			// handler, or the handler stays registered.
			EventDispatcher.Singleton.addEventHandler(EEventType.ActorThrowStart, EventDispatcher.EPriority.Indicator, onActorThrowStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}
		
		
		protected override void StopImpl ()
		{
			base.StopImpl ();

			EventDispatcher.Singleton.removeEventHandler(EEventType.ActorThrowStart, EventDispatcher.EPriority.Indicator, onActorThrowStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}
		
		protected override void CreateStopEvents ()
		{
			base.CreateStopEvents ();
			
			m_dizzinessEndEvent.Source = Source;
			m_dizzinessEndEvent.Weapon = Weapon;
			m_dizzinessEndEvent.Actor = Target;
			m_dizzinessEndEvent.Reason = Reason;
			m_dizzinessEndEvent.CausePushBack = CausePushBack;
			m_dizzinessEndEvent.DisableActorHit = DisableActorHit;
			m_dizzinessEndEvent.DisableGravity = DisableGravity;
			
			StopEvents.Add (m_dizzinessEndEvent);
		}
		
		void onActorThrowStartEventHandler (PankapuEventArgs args)
		{
			ActorThrowStartEvent actorThrowStart = args.Event as ActorThrowStartEvent;
			// Target is compared by reference, so a throw involving any other actor is ignored.
			// Calling Stop here ends the dizziness before its timed duration runs out.
			if(actorThrowStart.Actor == Target)
			{
				Stop ();
			}
		}
		
		void onDespawnStartEventHandler (PankapuEventArgs args)
		{
			DespawnStartEvent despawnStart = args.Event as DespawnStartEvent;
			// A despawn of the dizzy target ends the action early, which throws the end event
			// built in CreateStopEvents.
			if(despawnStart.Target == Target)
			{
				Stop ();
			}
		}
	}
}
