using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Spawns Target at Position with the spawn LookupSpawnID of its animator. It sends a
	/// SpawnStartEvent when it starts and a SpawnEndEvent when it stops: at once for an instant
	/// spawn, otherwise when the target ends its spawn (Actor.EndSpawn).
	/// </summary>
	public class SpawnAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private SpawnStartEvent m_spawnStartEvent = new SpawnStartEvent();
		private SpawnEndEvent m_spawnEndEvent = new SpawnEndEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.Spawn; } }
		public override bool IsInstant { get { return InstantSpawn; } }

		public GameElement Target { get; set; }
		public Vector3 Position { get; set; }
		public string LookupSpawnID { get; set; }
		public ActorAnimator.SpawnType SpawnType { get; private set; }
		public bool InstantSpawn { get; set; }
		/// <summary>
		/// A gravity driven target is moved down onto the ground below Position.
		/// </summary>
		public bool WarpToGround { get; set; }
		/// <summary>
		/// The camera jumps to the main character when it spawns.
		/// </summary>
		public bool ResetCameraPosition { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public SpawnAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			Target = null;
			Position = Vector3.zero;
			LookupSpawnID = string.Empty;
			SpawnType = null;
			InstantSpawn = false;
			WarpToGround = true;
			ResetCameraPosition = true;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			m_spawnStartEvent.Target = Target;
			m_spawnStartEvent.Position = Position;
			m_spawnStartEvent.InstantSpawn = InstantSpawn;
			m_spawnStartEvent.WarpToGround = WarpToGround;
			m_spawnStartEvent.ResetCameraPosition = ResetCameraPosition;
			m_spawnStartEvent.LookupSpawnID = LookupSpawnID;
			m_spawnStartEvent.SpawnType = null;

			StartEvents.Add(m_spawnStartEvent);
		}

		/// <summary>
		/// The target is placed once the spawn has been accepted, so a refused spawn leaves it
		/// where it is.
		/// </summary>
		protected override void StartImpl()
		{
			base.StartImpl();

			if (Target)
			{
				Target.Position = Position;

				MovableActor movable = Target as MovableActor;
				if (WarpToGround && movable)
				{
					movable.ClearGround();
					GravityActorMovementBehaviour movement = movable.Behaviour as GravityActorMovementBehaviour;
					if (movement)
					{
						movement.WarpToGround();
					}
				}
			}
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();

			m_spawnEndEvent.Target = Target;
			m_spawnEndEvent.Position = Position;
			m_spawnEndEvent.InstantSpawn = InstantSpawn;
			m_spawnEndEvent.WarpToGround = WarpToGround;
			m_spawnEndEvent.ResetCameraPosition = ResetCameraPosition;
			m_spawnEndEvent.LookupSpawnID = string.Empty;
			m_spawnEndEvent.SpawnType = SpawnType;

			StopEvents.Add(m_spawnEndEvent);
		}

		/// <summary>
		/// Keeps the spawn type the animator looked up, for the end event.
		/// </summary>
		protected override void eventThrowed(AbstractEvent e)
		{
			base.eventThrowed(e);

			if (e.Type == EEventType.SpawnStart)
			{
				SpawnType = (e as SpawnStartEvent).SpawnType;
			}
		}
	}
}
