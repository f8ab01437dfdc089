/*
 * A timed float state for an actor, thrown as a reusable start event and a reusable end event.
 * While it runs, it stops early on an attack start by the target, an aegis change on the target,
 * or a ground change of the target. When the target is Pankapu, it also cancels every nebula
 * change. Handlers are registered in StartImpl and removed with the same type and priority in
 * StopImpl.
 */
namespace Pankapu
{
	public class FloatAction : TimedAction
	{
		#region Private & Protected Attributes
		private FloatStartEvent m_floatStartEvent = new FloatStartEvent();
		private FloatEndEvent m_floatEndEvent = new FloatEndEvent();
		#endregion

		#region Properties
		public override EActionType Type{get{return EActionType.Float;}}
		public override bool IsInstant{ get { return false; } }

		public Actor Target { get; set; }
		#endregion
		
		//--------------------------------------------------------------------
		#region Constructors
		public FloatAction ()
		{

		}
		#endregion
		
		//--------------------------------------------------------------------
		public override void InitializeVars ()
		{
			Target = null;
		}

		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();
			
			m_floatStartEvent.Actor = Target;
			StartEvents.Add (m_floatStartEvent);
		}

		protected override void StartImpl ()
		{
			base.StartImpl ();
			
			// AttackStart
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Indicator, onAttackStartEventHandler);
			
			// AegisChangeStart
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, OnAegisChangeStartEventHandler);

			EventDispatcher.Singleton.addEventHandler (EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);

            // StartImpl reads Target.ActorID, so Target must be set before the action starts;
            // InitializeVars leaves it null.
            if (Target.ActorID == EActorID.Pankapu)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Validator, OnNebulaChangeEventHandler);
            }
        }

		protected override void CreateStopEvents ()
		{
			base.CreateStopEvents ();
			
			m_floatEndEvent.Actor = Target;
			StopEvents.Add (m_floatEndEvent);
		}

		protected override void StopImpl ()
		{
			base.StopImpl ();

			// AttackStart
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Indicator, onAttackStartEventHandler);
			
			// AegisChangeStart
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, OnAegisChangeStartEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
			
			// This repeats the test in StartImpl, so the nebula handler is removed only if it was
			// added.
			if (Target.ActorID == EActorID.Pankapu)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Validator, OnNebulaChangeEventHandler);
            }
        }
		
		//--------------------------------------------------------------------
		private void OnAegisChangeStartEventHandler(PankapuEventArgs args)
		{
			AegisChangeStartEvent aegisChangeStart = args.Event as AegisChangeStartEvent;
			if(aegisChangeStart.Target == Target)
			{
				Stop ();
			}
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent attackStart = args.Event as AttackStartEvent;

			// Attack start is matched on the weapon owner at Indicator priority, so an attack by
			// the floating actor ends the float.
			if(attackStart.Weapon.Owner == Target)
			{
				Stop ();
			}
		}
		
		private void onGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent groundChange = args.Event as GroundChangeEvent;
			// Target is compared with object.Equals here, while the other handlers in this class
			// use ==.
			if(((object)Target).Equals(groundChange.Target))
			{
				Stop ();
			}
		}
		
		private void OnNebulaChangeEventHandler (PankapuEventArgs args)
		{
			NebulaChangeEvent nebulaChangeEvent = args.Event as NebulaChangeEvent;
            // Cancels the change whatever its target; this handler is registered only for a
            // Pankapu target.
            nebulaChangeEvent.IsCancelled = true;
		}
	}
}
