/*
 * Tracks which grounded elements stand on this object by listening to GroundChange events at
 * Indicator priority. An element is added when an event names this GameObject as its new ground
 * and removed when it names it as the previous one. ClearGroundedElements tells every tracked
 * element to clear its ground and empties the list. On disable, this happens only when
 * ClearActorsGroundWhenDisabled is set and a GameManager singleton exists.
 */
using System.Collections.Generic;

namespace Pankapu
{
	public class Ground
		: GameElement 
	{
		public enum EGroundType
			: int
		{
			Undefined = 0,
		}

		public const string InstantBreakingPlatformTag = "InstantBreakingPlatform";

		public bool ClearActorsGroundWhenDisabled = true;

		protected List<IGroundedGameElement> m_groundedElements = new List<IGroundedGameElement>();
		public List<IGroundedGameElement> GroundElements { get { return m_groundedElements; } }

		protected override void OnDestroy()
		{
			base.OnDestroy();

			m_groundedElements = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher
				.Singleton
				.addEventHandler(
					EEventType.GroundChange,
					EventDispatcher.EPriority.Indicator,
					this.OnGroundChangeEventHandler
				);
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher
				.Singleton
				.removeEventHandler(
					EEventType.GroundChange, 
					EventDispatcher.EPriority.Indicator, 
					this.OnGroundChangeEventHandler
				);

			// Clearing is skipped when no GameManager singleton is present in the scene.
			if (ClearActorsGroundWhenDisabled && InSceneSingleton<GameManager>.Singleton)
			{
				ClearGroundedElements();
			}
		}

		protected void ClearGroundedElements()
		{
			for (int i = 0; i < m_groundedElements.Count; ++i)
			{
				m_groundedElements[i].ClearGround();
			}
			m_groundedElements.Clear();
		}

		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			var collisionEvent = args.Event as GroundChangeEvent;

			// The add branch is checked first, so an event naming this object as both new and
			// previous ground adds the element.
			if (collisionEvent.NewGround == this.gameObject)
			{
				m_groundedElements.Add(collisionEvent.Target);
			}
			else if (collisionEvent.PreviousGround == this.gameObject)
			{
				m_groundedElements.Remove(collisionEvent.Target);
			}
		}
	}
}
