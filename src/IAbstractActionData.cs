/*
 * Action data that reads and writes itself in binary and builds actions.
 */
using System.IO;

namespace Pankapu
{
	public interface IAbstractActionData
	{
		EActionDataType Type { get; }
		IAbstractAction CreateAction(IGameElement sender);
		void Write(BinaryWriter writer);
		void Read(BinaryReader reader);
	}
}
