/*
 * Action data that unlocks a weapon for an aegis. It writes both values as single bytes after the
 * shared header and copies them onto a new WeaponUnlockAction without using the target.
 */
using System;
using System.IO;

namespace Pankapu
{
	public class WeaponUnlockActionData : AbstractActionData<GameElement>
    {
        public EAegisType Aegis;
        public EWeaponID WeaponID;

		public override EActionDataType Type
		{
			get
			{
				return EActionDataType.WeaponUnlock;
			}
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write((byte)Aegis);
            writer.Write((byte)WeaponID);
		}

		public override void Read(BinaryReader reader, int version)
		{
			// The order must match Write: the aegis byte first, then the weapon byte.
			Aegis = (EAegisType)reader.ReadByte();
            WeaponID = (EWeaponID)reader.ReadByte();
		}

        protected override IAbstractAction createActionImpl(IGameElement sender, GameElement target)
        {
            var action = new WeaponUnlockAction();
            action.Aegis = Aegis;
            action.WeaponID = WeaponID;
            return action;
		}
	}
}
