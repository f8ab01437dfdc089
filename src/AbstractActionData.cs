/*
 * Base for serializable action descriptions. It picks an action's target, either the sender or one
 * of the player's aegis, and hands it to a subclass that builds the action. It also writes and
 * reads a shared header ahead of the subclass fields. The factory consumes the leading type
 * integer, so Read(reader) starts at the version.
 */
using System;
using System.IO;

namespace Pankapu
{
	public abstract class AbstractActionData<T> : IAbstractActionData where T : GameElement
    {
        /// <summary>
        /// Written into every record; Read compares the stored value against thresholds to decide
        /// which optional header and subclass fields exist.
        /// </summary>
        public const short VERSION = 4;

        public enum ETargetingType
        {
            Sender,
            Aegis
        }

        /// <summary>
        /// Defaults to Sender, and older records without a targeting field keep that default.
        /// </summary>
        public ETargetingType TargetingType = ETargetingType.Sender;
        public EAegisType TargetingAegis;

        public abstract EActionDataType Type { get; }

        public IAbstractAction CreateAction(IGameElement sender)
        {
            T target = null;
            switch(TargetingType)
            {
                case ETargetingType.Sender:
                    target = sender as T;
                    break;
                case ETargetingType.Aegis:
                    Player player = sender as Player;
                    // Aegis targeting expects the sender to be a Player whose aegis of
                    // TargetingAegis becomes the target.
                    target = player.GetAegisByType(TargetingAegis) as T;
                    break;
            }

            return createActionImpl(sender, target);
        }

        protected abstract IAbstractAction createActionImpl(IGameElement sender, T target);

        /// <summary>
        /// Header layout: int type, short version, uint targeting type, ushort aegis; subclasses
        /// call this first and then append their own fields.
        /// </summary>
        public virtual void Write(BinaryWriter writer)
        {
            writer.Write((int)Type);
            writer.Write(VERSION);
            writer.Write((uint)TargetingType);
            writer.Write((ushort)TargetingAegis);
        }

        public void Read(BinaryReader reader)
        {
            // Old records lack fields: version 1 has neither targeting field, and version 2 has
            // the targeting type but no aegis, so the missing fields keep their defaults.
            short version = reader.ReadInt16();
            if (version > 1)
                TargetingType = (ETargetingType)reader.ReadUInt32();
            if (version > 2)
                TargetingAegis = (EAegisType)reader.ReadUInt16();
            Read(reader, version);
        }

        public abstract void Read(BinaryReader reader, int version);
		
	}
}
