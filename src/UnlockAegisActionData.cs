/*
 * Action data that unlocks an aegis. It stores the aegis as a single byte after the shared header
 * and builds an AegisUnlockAction that uses neither sender nor target.
 */
using System;
using System.IO;

namespace Pankapu
{
	public class UnlockAegisActionData : AbstractActionData<GameElement>
    {
        public EAegisType Aegis;

		public override EActionDataType Type
		{
			get
			{
				return EActionDataType.UnlockAegis;
			}
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// Written as one byte, unlike the ushort aegis in the shared header, so Read must use
			// ReadByte.
			writer.Write((byte)Aegis);
		}

		public override void Read(BinaryReader reader, int version)
		{
			Aegis = (EAegisType)reader.ReadByte();
		}

        protected override IAbstractAction createActionImpl(IGameElement sender, GameElement targets)
        {
            var action = new AegisUnlockAction();
            action.Aegis = this.Aegis;
            return action;
		}
	}
}
