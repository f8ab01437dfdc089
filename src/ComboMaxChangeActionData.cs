/*
 * Action data for a change to a combo maximum for one aegis, optionally for air. It is serialized
 * after the shared header and copied onto a new ComboMaxChangeAction.
 */
using System;
using System.IO;

namespace Pankapu
{
	public class ComboMaxChangeActionData : AbstractActionData<GameElement>
    {
		public EAegisType AegisType;
        public bool Air = false;
        public EOperationType Operation;
		public int Modifier = 0;

		public override EActionDataType Type
		{
			get 
			{
				return EActionDataType.ComboMaxChange;
			}
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
            // Aegis and operation are written as ints, with the Air bool as a single byte between
            // them.
            writer.Write((int)AegisType);
            writer.Write(Air);
			writer.Write((int)Operation);
			writer.Write(Modifier);
		}

		public override void Read(BinaryReader reader, int version)
		{
			AegisType = (EAegisType)reader.ReadInt32();
            // Air exists only from version 4; version 3 data goes straight from aegis to operation
            // and keeps Air at its false default.
            if(version >= 4)
			    Air = reader.ReadBoolean();
			Operation = (EOperationType)reader.ReadInt32();
			Modifier = reader.ReadInt32();
		}

        protected override IAbstractAction createActionImpl(IGameElement sender, GameElement target)
        {
            var action = new ComboMaxChangeAction();
            action.Aegis = AegisType;
            action.Air = Air;
            // The created action receives the stored Operation.
            action.Operation = Operation;
            action.Modifier = Modifier;
            return action;
		}
	}
}
