/*
 * Action data for changing a feature by an operation and an integer modifier. It is serialized as
 * three ints after the shared header and applied to a pooled FeatureChangeAction aimed at the
 * resolved target.
 */
using System;
using System.IO;

namespace Pankapu
{
	public class FeatureChangeActionData : AbstractActionData<GameElement>
	{
		public EFeatureType FeatureType;
		public EOperationType Operation;
		public int Modifier = 0;

		public override EActionDataType Type
		{
			get 
			{
				return EActionDataType.FeatureChange;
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
		/// Reads feature type, operation and modifier in Write's order; the version is not
		/// consulted.
		/// </summary>
		public override void Read(BinaryReader reader, int version)
		{
			FeatureType = (EFeatureType)reader.ReadInt32();
			Operation = (EOperationType)reader.ReadInt32();
			Modifier = reader.ReadInt32();
		}

        protected override IAbstractAction createActionImpl(IGameElement sender, GameElement target)
        {
            var action = ActionPool<FeatureChangeAction>.GetAction();
            action.Target = target;
            action.FeatureType = FeatureType;
            action.Operation = Operation;
            // The modifier is set as the action's BaseModifier.
            action.BaseModifier = Modifier;
            return action;
		}
	}
}
