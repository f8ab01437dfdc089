/*
 * Action data for changing a feature's maximum value, with the same three-int layout as
 * FeatureChangeActionData. It builds a new FeatureMaxValueChangeAction, given the target in its
 * constructor, rather than a pooled one.
 */
using System;
using System.IO;

namespace Pankapu
{
	public class FeatureMaxValueChangeActionData : AbstractActionData<GameElement>
    {
        public EFeatureType FeatureType;
        public EOperationType Operation;
        public int Modifier = 0;

        public override EActionDataType Type
		{
			get 
			{
				return EActionDataType.FeatureMaxValueChange;
			}
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
            writer.Write((int)FeatureType);
            writer.Write((int)Operation);
            writer.Write(Modifier);
        }

		/// <summary>
		/// Reads feature type, operation and modifier in Write's order, whatever the version.
		/// </summary>
		public override void Read(BinaryReader reader, int version)
		{
            FeatureType = (EFeatureType)reader.ReadInt32();
            Operation = (EOperationType)reader.ReadInt32();
            Modifier = reader.ReadInt32();
        }

        protected override IAbstractAction createActionImpl(IGameElement sender, GameElement target)
        {
            var action = new FeatureMaxValueChangeAction(target);
            action.FeatureType = FeatureType;
            action.Operation = Operation;
            action.Modifier = Modifier;
            return action;
		}
	}
}
