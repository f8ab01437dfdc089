// Stand-in for the Spine runtime (spine-csharp): setup data of a skeleton (bones, slots, skins, animations, events).
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		public Skin defaultSkin;
		// Length given to an animation that nobody described (no skeleton file is parsed here).
		public const float DefaultAnimationDuration = 1f;

		public string Name { get; set; }
		public ExposedList<BoneData> Bones { get; } = new ExposedList<BoneData>();
		public ExposedList<SlotData> Slots { get; } = new ExposedList<SlotData>();
		public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
		public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
		public ExposedList<EventData> Events { get; } = new ExposedList<EventData>();
		public Skin DefaultSkin { get { return defaultSkin; } set { defaultSkin = value; } }

		// The start and the tests describe a skeleton through these Add calls.
		public Animation AddAnimation(string name, float duration, params Event[] events)
		{
			var animation = new Animation(name, duration, events);
			for (int i = 0; i < Animations.Count; i++)
				if (Animations.Items[i].Name == name) { Animations.Items[i] = animation; return animation; }
			Animations.Add(animation);
			return animation;
		}

		public BoneData AddBone(string name, string parentName = null)
		{
			var bone = new BoneData(Bones.Count, name, parentName == null ? null : FindBone(parentName));
			Bones.Add(bone);
			return bone;
		}

		public SlotData AddSlot(string name, string boneName = null, string attachmentName = null)
		{
			var bone = boneName == null ? (Bones.Count > 0 ? Bones.Items[0] : AddBone("root")) : FindBone(boneName);
			var slot = new SlotData(Slots.Count, name, bone) { attachmentName = attachmentName };
			Slots.Add(slot);
			return slot;
		}

		public Skin AddSkin(string name)
		{
			var skin = new Skin(name);
			Skins.Add(skin);
			if (name == "default") DefaultSkin = skin;
			return skin;
		}

		// Find* answer what was added; a name nobody added is created on first request (a bone, slot, skin
		// or event with setup values, an animation of DefaultAnimationDuration without events), since the
		// game's skeleton files are not read here.
		public Animation FindAnimation(string name)
		{
			// A null name gives null here, where Spine throws.
			if (name == null) return null;
			foreach (var a in Animations) if (a.Name == name) return a;
			return AddAnimation(name, DefaultAnimationDuration);
		}

		public BoneData FindBone(string name)
		{
			foreach (var b in Bones) if (b.Name == name) return b;
			// A bone created on request hangs from the first bone, or becomes the root when there
			// is none.
			return AddBone(name, Bones.Count > 0 ? Bones.Items[0].Name : null);
		}

		public int FindSlotIndex(string name)
		{
			foreach (var s in Slots) if (s.Name == name) return s.Index;
			// A slot created on request sits on the first bone, and a root bone is added when
			// there is none.
			return AddSlot(name).Index;
		}

		public SlotData FindSlot(string name) { return Slots.Items[FindSlotIndex(name)]; }

		public Skin FindSkin(string name)
		{
			foreach (var s in Skins) if (s.Name == name) return s;
			return AddSkin(name);
		}
	}

	public class BoneData
	{
		public BoneData(int index, string name, BoneData parent)
		{
			Index = index;
			Name = name;
			Parent = parent;
		}

		public int Index { get; private set; }
		public string Name { get; private set; }
		public BoneData Parent { get; private set; }
		public float X { get; set; }
		public float Y { get; set; }
		public float Rotation { get; set; }
		public float ScaleX { get; set; } = 1f;
		public float ScaleY { get; set; } = 1f;
	}

	public class SlotData
	{
		public string attachmentName;

		public SlotData(int index, string name, BoneData boneData)
		{
			Index = index;
			Name = name;
			BoneData = boneData;
		}

		public int Index { get; private set; }
		public string Name { get; private set; }
		public BoneData BoneData { get; private set; }
		public string AttachmentName { get { return attachmentName; } set { attachmentName = value; } }
		public float R { get; set; } = 1f;
		public float G { get; set; } = 1f;
		public float B { get; set; } = 1f;
		public float A { get; set; } = 1f;
	}

	public class Skin
	{
		private readonly Dictionary<(int, string), Attachment> m_attachments = new Dictionary<(int, string), Attachment>();

		public Skin(string name) { Name = name; }

		public string Name { get; private set; }

		public void AddAttachment(int slotIndex, string name, Attachment attachment) { m_attachments[(slotIndex, name)] = attachment; }

		public Attachment GetAttachment(int slotIndex, string name)
		{
			Attachment attachment;
			return m_attachments.TryGetValue((slotIndex, name), out attachment) ? attachment : null;
		}

		public void FindNamesForSlot(int slotIndex, List<string> names)
		{
			foreach (var key in m_attachments.Keys) if (key.Item1 == slotIndex) names.Add(key.Item2);
		}

		public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments)
		{
			foreach (var pair in m_attachments) if (pair.Key.Item1 == slotIndex) attachments.Add(pair.Value);
		}

		public override string ToString() { return Name; }
	}

	/// <summary>
	/// This class is concrete here, unlike Spine's abstract Attachment, so a bare one can stand for
	/// a name.
	/// </summary>
	public class Attachment
	{
		public Attachment(string name) { Name = name; }

		public string Name { get; private set; }

		public override string ToString() { return Name; }
	}
}
