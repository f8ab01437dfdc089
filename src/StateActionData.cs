/*
 * Shared base for timed state actions: writes duration, interval and chances as floats after the
 * common header, and reads them back in that order before any subclass fields.
 */
using System.IO;

namespace Pankapu
{
	public abstract class StateActionData : AbstractActionData<GameElement>
	{
		public float Duration = 0;
        public float Interval = 0;
        public float Chances = 0;

		protected StateActionData()
		{
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write(Duration);
			writer.Write(Interval);
			writer.Write(Chances);
		}

		public override void Read(BinaryReader reader, int version)
		{
			Duration = reader.ReadSingle();
			Interval = reader.ReadSingle();
            Chances = reader.ReadSingle();
        }
	}
}
