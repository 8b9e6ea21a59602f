// Stand-in for the Carthage engine, which is not to be had: named binary tags, the form that
// cell components are generated, loaded and saved in.
using System;
using System.Collections.Generic;
using System.IO;

namespace Carthage.NBTLib.Tags
{
    public abstract class Tag
    {
        public string Name { get; private set; }

        protected Tag(string name)
        {
            Name = name;
        }

        protected abstract byte TypeId { get; }

        protected abstract void WritePayload(BinaryWriter writer);

        public void Write(BinaryWriter writer)
        {
            writer.Write(TypeId);
            writer.Write(Name);
            WritePayload(writer);
        }

        public static Tag Read(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            string name = reader.ReadString();
            switch (type)
            {
                case 1: return new TagByte(name, reader.ReadByte());
                case 5: return new TagFloat(name, reader.ReadSingle());
                case 10:
                    TagCompound compound = new TagCompound(name);
                    for (int count = reader.ReadInt32(); count > 0; count--)
                        compound.Set(Read(reader));
                    return compound;
                default: throw new InvalidDataException("Unknown tag type " + type);
            }
        }
    }

    public class TagByte : Tag
    {
        public byte Value;

        public TagByte(string name, byte value) : base(name)
        {
            Value = value;
        }

        protected override byte TypeId { get { return 1; } }

        protected override void WritePayload(BinaryWriter writer)
        {
            writer.Write(Value);
        }
    }

    public class TagFloat : Tag
    {
        public float Value;

        public TagFloat(string name, float value) : base(name)
        {
            Value = value;
        }

        protected override byte TypeId { get { return 5; } }

        protected override void WritePayload(BinaryWriter writer)
        {
            writer.Write(Value);
        }
    }

    public class TagCompound : Tag
    {
        readonly Dictionary<string, Tag> tags = new Dictionary<string, Tag>();

        public TagCompound(string name) : base(name) { }

        public IEnumerable<Tag> Tags
        {
            get { return tags.Values; }
        }

        public void Set(Tag tag)
        {
            tags[tag.Name] = tag;
        }

        public T Get<T>(string name) where T : Tag
        {
            Tag tag;
            if (!tags.TryGetValue(name, out tag))
                throw new KeyNotFoundException("No tag " + name + " in " + Name);
            return (T)tag;
        }

        protected override byte TypeId { get { return 10; } }

        protected override void WritePayload(BinaryWriter writer)
        {
            writer.Write(tags.Count);
            foreach (Tag tag in tags.Values)
                tag.Write(writer);
        }
    }
}
