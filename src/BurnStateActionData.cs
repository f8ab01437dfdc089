/*
 * Burn state data that adds a damage amount after StateActionData's duration, interval and
 * chances, and configures a pooled BurnStateAction with it.
 */
using System;
using System.IO;

namespace Pankapu
{
	public class BurnStateActionData : StateActionData
	{
        public int Damages = 0;

        public override EActionDataType Type
		{
			get 
			{
				return EActionDataType.BurnState;
			}
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write(Damages);
		}

		public override void Read(BinaryReader reader, int version)
        {
            base.Read(reader, version);
			Damages = reader.ReadInt32();
		}

        protected override IAbstractAction createActionImpl(IGameElement sender, GameElement target)
        {
            var action = ActionPool<BurnStateAction>.GetAction();
			// A target that is not an Actor becomes null here.
			action.Target = target as Actor;
			action.Damages = Damages;
            // Interval is handed to the action as its tick interval.
            action.TickInterval = Interval;
            action.Duration = Duration;
            return action;
		}
	}
}
