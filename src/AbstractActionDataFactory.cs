/*
 * Maps an action data type code to a new empty data object. It also rebuilds a stored object by
 * reading the int type code from the stream, creating the matching object and letting it read the
 * rest of its fields.
 */
using System.IO;

namespace Pankapu
{
	public static class AbstractActionDataFactory
	{
		public static IAbstractActionData Factory(EActionDataType type)
		{
			switch (type)
			{
				case EActionDataType.BurnInfoChange:
					return new BurnInfoChangeActionData();
				case EActionDataType.BurnState:
					return new BurnStateActionData();
				case EActionDataType.ComboMaxChange:
					return new ComboMaxChangeActionData();
				case EActionDataType.FeatureMaxValueChange:
					return new FeatureMaxValueChangeActionData();
				case EActionDataType.BraveryCrystalDestructor:
					return new BraveryCrystalDestructorActionData();
				case EActionDataType.UnlockAegis:
					return new UnlockAegisActionData();
				case EActionDataType.FeatureChange:
					return new FeatureChangeActionData();
                case EActionDataType.WeaponUnlock:
                    return new WeaponUnlockActionData();
                default:
					// Type codes without a case give null.
					return null;
			}
		}

		public static IAbstractActionData Factory(BinaryReader reader)
		{
			// The int type code is the first field AbstractActionData.Write emits, ahead of the
			// version, so it must be consumed before data.Read.
			EActionDataType type = (EActionDataType)reader.ReadInt32();
			IAbstractActionData data = Factory(type);
			data.Read(reader);
			return data;
		}
	}
}
