/*
 * Action data with no fields beyond the shared header; it writes only that header and builds a
 * BraveryCrystalDestructorAction that uses neither sender nor target.
 */
using System;
using System.IO;

namespace Pankapu
{
	public class BraveryCrystalDestructorActionData : AbstractActionData<GameElement>
	{
		public override EActionDataType Type
		{
			get 
			{
				return EActionDataType.BraveryCrystalDestructor;
			}
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
		}

		public override void Read(BinaryReader reader, int version)
		{
		}

        protected override IAbstractAction createActionImpl(IGameElement sender, GameElement targets)
        {
            var action = new BraveryCrystalDestructorAction();
            return action;
        }
	}
}
