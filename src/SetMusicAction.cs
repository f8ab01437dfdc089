/*
 * Instant pooled action that raises a SetMusicEvent naming a music event and whether the music
 * playing before may fade out.
 */
namespace Pankapu
{
	/// <summary>
	/// Changes the music to FmodEvent, fading the previous one out when allowed.
	/// </summary>
	public class SetMusicAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private SetMusicEvent m_startEvent = new SetMusicEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.SetMusic; } }
		public override bool IsInstant { get { return true; } }

		public string FmodEvent { get; set; }
		public bool AllowFadeOutPreviousMusic { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public SetMusicAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			FmodEvent = string.Empty;
			// Fading out the previous music is allowed unless turned off.
			AllowFadeOutPreviousMusic = true;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			m_startEvent.FmodEvent = FmodEvent;
			// The flag's name differs on the event, AllowFadeOutOnPreviousMusic, but the value is
			// copied as is.
			m_startEvent.AllowFadeOutOnPreviousMusic = AllowFadeOutPreviousMusic;

			StartEvents.Add(m_startEvent);
		}
	}
}
