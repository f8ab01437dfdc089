/*
 * Ends a level when the main character enters this trigger, by starting a pooled LevelEndAction
 * that carries the inspector's end settings. For an InteractiveDoor, entering only marks the
 * player as inside. Run then ends the level once vertical move input passes 0.5 while the player
 * is inside. m_ended stops Run from ending it again until the object is re-enabled.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	/// <summary>
	/// End of a level or of a level part. When the main character reaches it the level ends
	/// (reason EndReached) and the character leaves as DespawnType says; with an interactive door,
	/// the level ends once the player pushes up inside the zone.
	/// </summary>
	public class EndPoint : GameElement
	{
		#region Inner Types

		public enum EDespawnType
		{
			Undefined,
			InteractiveDoor,
			ToLeft,
			ToRight,
			Teleport,
			ItopiaTeleport,
		}

		#endregion

		#region Inspector fields

		public EDespawnType DespawnType = EDespawnType.Undefined;
		public ELevelEndType EndType = ELevelEndType.EndLevel;
		public int NextPart = 0;
		public int EntryPoint = 0;
		public bool ForceNextScene = false;
		public string ForceNextSceneName = string.Empty;
		public bool ForceNextSceneEntryPoint = false;
		public int ForceNextSceneEntryPointIndex = 0;

		#endregion

		#region Private fields

		private bool m_playerInside;
		private bool m_ended;

		#endregion

		#region MonoBehaviour methods

		protected override void OnEnable()
		{
			base.OnEnable();
			// Re-enabling clears both flags, so the end point starts with nobody inside and not
			// yet ended.
			m_playerInside = false;
			m_ended = false;
		}

		public override void Run()
		{
			base.Run();

			// Input must point clearly upward: a Move.Y of 0.3 is ignored, 1 ends the level.
			if (m_playerInside && !m_ended && PlayerPreferences.GameInput.Move.Y > 0.5f)
			{
				end();
			}
		}

		#endregion

		#region Physics Events

		private void OnTriggerEnter2D(Collider2D collider)
		{
			if (!this.triggerEnterEnabled) return;

			if (isMainCharacter(collider))
			{
				if (DespawnType == EDespawnType.InteractiveDoor)
				{
					m_playerInside = true;
				}
				else
				{
					// Every other despawn type ends the level on contact, without checking
					// m_ended.
					end();
				}
			}
		}

		private void OnTriggerExit2D(Collider2D collider)
		{
			if (!this.triggerExitEnabled) return;

			if (isMainCharacter(collider))
			{
				m_playerInside = false;
			}
		}

		#endregion

		#region Methods

		private bool isMainCharacter(Collider2D collider)
		{
			Actor actor;
			// The cast to object makes this a plain reference comparison rather than the engine's
			// overloaded operator; with no cached game manager the collider never counts as the
			// main character.
			return ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor)
				&& m_gameManagerCached != null
				&& (object)actor == (object)m_gameManagerCached.MainCharacter;
		}

		private void end()
		{
			m_ended = true;
			m_playerInside = false;

			LevelEndAction action = ActionPool<LevelEndAction>.GetAction();
			action.EndReason = ELevelEndReason.EndReached;
			action.DespawnType = DespawnType;
			action.EndType = EndType;
			action.NextPart = NextPart;
			action.EntryPoint = EntryPoint;
			action.ForceNextScene = ForceNextScene;
			action.ForceNextSceneName = ForceNextSceneName;
			action.ForceNextSceneEntryPoint = ForceNextSceneEntryPoint;
			action.ForceNextSceneEntryPointIndex = ForceNextSceneEntryPointIndex;
			action.Start();
		}

		#endregion
	}
}
