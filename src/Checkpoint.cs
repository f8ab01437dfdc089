using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	/// <summary>
	/// A place the main character starts or restarts from. The level start picks the checkpoint
	/// whose Index matches the game manager's entry point (else the Default one) and spawns the
	/// character there as SpawnType says. When the main character reaches it, the checkpoint is
	/// activated (a CheckpointActivateAction), unless it already is the last one activated.
	/// </summary>
	public class Checkpoint : GameElement
	{
		#region Inner Types

		public enum ESpawnType
		{
			Instant,
			FromLeft,
			FromRight,
			Teleport,
			ItopiaTeleport,
		}

		#endregion

		#region Inspector fields

		public int Index;
		public bool Default = false;
		public ESpawnType SpawnType = ESpawnType.Instant;
		/// <summary>Whether reaching the checkpoint may give life back.</summary>
		public bool LifeGainAllowed = true;

		#endregion

		#region Physics Events

		private void OnTriggerEnter2D(Collider2D collider)
		{
			if (!this.triggerEnterEnabled) return;

			Actor actor;
			if (ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor)
				&& m_gameManagerCached != null
				&& (object)actor == (object)m_gameManagerCached.MainCharacter
				&& m_gameManagerCached.LastCheckPoint != this)
			{
				Activate(actor);
			}
		}

		#endregion

		#region Methods

		public void Activate(Actor activator)
		{
			CheckpointActivateAction action = ActionPool<CheckpointActivateAction>.GetAction();
			action.Target = this;
			action.Activator = activator;
			action.LifeGainAllowed = LifeGainAllowed;
			action.Start();
		}

		#endregion
	}
}
