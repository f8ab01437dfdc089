/*
 * Action data holding four burn modifiers, serialized after the shared header and copied onto a
 * BurnInfoChangeAction built for the resolved target.
 */
using System;
using System.IO;

namespace Pankapu
{
	public class BurnInfoChangeActionData : AbstractActionData<GameElement>
	{
		public int DamagesModifier = 0;
		public float DamagesIntervalModifier = 0;
        public float DurationModifier = 0;
        public float ChancesModifier = 0;

		public override EActionDataType Type
		{
			get 
			{
				return EActionDataType.BurnInfoChange;
			}
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write(DamagesModifier);
			writer.Write(DamagesIntervalModifier);
			writer.Write(DurationModifier);
            writer.Write(ChancesModifier);
		}
		
		/// <summary>
		/// Reads in the same order Write emits, one int then three floats; the version is not
		/// consulted, so all four fields must be present.
		/// </summary>
		public override void Read(BinaryReader reader, int version)
		{
			DamagesModifier = reader.ReadInt32();
			DamagesIntervalModifier = reader.ReadSingle();
			DurationModifier = reader.ReadSingle();
            ChancesModifier = reader.ReadSingle();
        }

        protected override IAbstractAction createActionImpl(IGameElement sender, GameElement target)
        {
            var action = new BurnInfoChangeAction(target);
            action.DamagesModifier = DamagesModifier;
            action.DamagesIntervalModifier = DamagesIntervalModifier;
            action.DurationModifier = DurationModifier;
            // The stored ChancesModifier goes to the action's ChanceModifier property.
            action.ChanceModifier = ChancesModifier;
            return action;
		}
	}
}
