/*
 * Instant pooled action that reports a new screen resolution and fullscreen choice in a
 * ResolutionChangeEvent and applies them through Screen.SetResolution when it starts.
 */
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Changes the screen resolution to Resolution and tells it.
	/// </summary>
	public class ResolutionChangeAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private ResolutionChangeEvent m_startEvent = new ResolutionChangeEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.ResolutionChange; } }
		public override bool IsInstant { get { return true; } }

		public Resolution Resolution { get; set; }
		public bool Fullscreen { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public ResolutionChangeAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			// default(Resolution) has zero width, height and refresh rate, so these must be set
			// before the action starts.
			Resolution = default(Resolution);
			Fullscreen = false;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// Resolution is a struct, so the event gets its own copy.
			m_startEvent.Resolution = Resolution;
			m_startEvent.Fullscreen = Fullscreen;

			StartEvents.Add(m_startEvent);
		}

		protected override void StartImpl()
		{
			base.StartImpl();
			// Only width, height and refresh rate are taken from Resolution; the fullscreen choice
			// comes from Fullscreen.
			Screen.SetResolution(Resolution.width, Resolution.height, Fullscreen, Resolution.refreshRate);
		}
	}
}
