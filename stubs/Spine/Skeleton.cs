// Stand-in for the Spine runtime (spine-csharp): a skeleton instance with its bones, slots, skin and colour.
using System;

namespace Spine
{
	public class Skeleton
	{
		public float r = 1f, g = 1f, b = 1f, a = 1f;
		private Skin m_skin;

		public Skeleton(SkeletonData data)
		{
			Data = data;
			foreach (var boneData in data.Bones) AddBone(boneData);
			foreach (var slotData in data.Slots) Slots.Add(new Slot(slotData, FindBone(slotData.BoneData.Name)));
			SetToSetupPose();
			UpdateWorldTransform();
		}

		public SkeletonData Data { get; private set; }
		public ExposedList<Bone> Bones { get; } = new ExposedList<Bone>();
		public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();
		public Skin Skin { get { return m_skin; } set { SetSkin(value); } }
		public float R { get { return r; } set { r = value; } }
		public float G { get { return g; } set { g = value; } }
		public float B { get { return b; } set { b = value; } }
		public float A { get { return a; } set { a = value; } }
		public float X { get; set; }
		public float Y { get; set; }
		public float ScaleX { get; set; } = 1f;
		public float ScaleY { get; set; } = 1f;

		private Bone AddBone(BoneData data)
		{
			var bone = new Bone(data, this, data.Parent == null ? null : FindBone(data.Parent.Name));
			Bones.Add(bone);
			return bone;
		}

		// A bone or slot name the data does not hold is added to it (see SkeletonData.Find*).
		public Bone FindBone(string boneName)
		{
			foreach (var bone in Bones) if (bone.Data.Name == boneName) return bone;
			return AddBone(Data.FindBone(boneName));
		}

		/// <summary>
		/// A slot name the data lacks gets a new slot here, where Spine returns -1; slots added to
		/// the data later are appended to Slots as well.
		/// </summary>
		public int FindSlotIndex(string slotName)
		{
			int index = Data.FindSlotIndex(slotName);
			while (Slots.Count <= index)
			{
				var data = Data.Slots.Items[Slots.Count];
				var slot = new Slot(data, FindBone(data.BoneData.Name));
				Slots.Add(slot);
			}
			return index;
		}

		public Slot FindSlot(string slotName) { return Slots.Items[FindSlotIndex(slotName)]; }

		/// <summary>
		/// An unknown skin name gets a new empty skin here, where Spine throws.
		/// </summary>
		public void SetSkin(string skinName) { SetSkin(Data.FindSkin(skinName)); }

		// As Spine: with no previous skin, each slot takes the new skin's attachment of its setup name.
		public void SetSkin(Skin newSkin)
		{
			// Changing from one skin to another attaches nothing here, whereas Spine attaches the
			// new skin's entries wherever the old skin's were attached.
			if (newSkin != null && m_skin == null)
			{
				foreach (var slot in Slots)
				{
					var name = slot.Data.AttachmentName;
					var attachment = name == null ? null : newSkin.GetAttachment(slot.Data.Index, name);
					if (attachment != null) slot.Attachment = attachment;
				}
			}
			m_skin = newSkin;
		}

		public Attachment GetAttachment(int slotIndex, string attachmentName)
		{
			Attachment attachment = m_skin == null ? null : m_skin.GetAttachment(slotIndex, attachmentName);
			if (attachment == null && Data.DefaultSkin != null) attachment = Data.DefaultSkin.GetAttachment(slotIndex, attachmentName);
			return attachment;
		}

		// An attachment name found in no skin gives a bare attachment of that name.
		public void SetAttachment(string slotName, string attachmentName)
		{
			var slot = FindSlot(slotName);
			slot.Attachment = attachmentName == null ? null : (GetAttachment(slot.Data.Index, attachmentName) ?? new Attachment(attachmentName));
		}

		public void SetToSetupPose()
		{
			SetBonesToSetupPose();
			SetSlotsToSetupPose();
		}

		public void SetBonesToSetupPose()
		{
			foreach (var bone in Bones) bone.SetToSetupPose();
		}

		public void SetSlotsToSetupPose()
		{
			foreach (var slot in Slots)
			{
				slot.SetToSetupPose();
				var name = slot.Data.AttachmentName;
				// A name that no skin holds gives a bare attachment here, where Spine leaves the
				// slot empty.
				slot.Attachment = name == null ? null : (GetAttachment(slot.Data.Index, name) ?? new Attachment(name));
			}
		}

		public void UpdateWorldTransform()
		{
			// No constraints are applied here, unlike Spine.
			foreach (var bone in Bones) bone.UpdateWorldTransform();
		}
	}

	public class Bone
	{
		public float x, y, rotation, scaleX, scaleY;
		public float a, b, c, d, worldX, worldY;

		public Bone(BoneData data, Skeleton skeleton, Bone parent)
		{
			Data = data;
			Skeleton = skeleton;
			Parent = parent;
			SetToSetupPose();
		}

		public BoneData Data { get; private set; }
		public Skeleton Skeleton { get; private set; }
		public Bone Parent { get; private set; }
		public float X { get { return x; } set { x = value; } }
		public float Y { get { return y; } set { y = value; } }
		public float Rotation { get { return rotation; } set { rotation = value; } }
		public float ScaleX { get { return scaleX; } set { scaleX = value; } }
		public float ScaleY { get { return scaleY; } set { scaleY = value; } }
		public float WorldX { get { return worldX; } }
		public float WorldY { get { return worldY; } }

		public void SetToSetupPose()
		{
			x = Data.X;
			y = Data.Y;
			rotation = Data.Rotation;
			scaleX = Data.ScaleX;
			scaleY = Data.ScaleY;
		}

		// Local transform composed with the parent's world transform (the root with the skeleton's position and scale).
		public void UpdateWorldTransform()
		{
			// Shear and inherit modes are ignored here, unlike Spine.
			float rad = rotation * (float)Math.PI / 180f, cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
			float la = cos * scaleX, lb = -sin * scaleY, lc = sin * scaleX, ld = cos * scaleY;
			if (Parent == null)
			{
				float sx = Skeleton.ScaleX, sy = Skeleton.ScaleY;
				a = la * sx; b = lb * sx; c = lc * sy; d = ld * sy;
				worldX = x * sx + Skeleton.X;
				worldY = y * sy + Skeleton.Y;
				return;
			}
			var p = Parent;
			a = p.a * la + p.b * lc; b = p.a * lb + p.b * ld;
			c = p.c * la + p.d * lc; d = p.c * lb + p.d * ld;
			worldX = p.a * x + p.b * y + p.worldX;
			worldY = p.c * x + p.d * y + p.worldY;
		}

		public override string ToString() { return Data.Name; }
	}

	public class Slot
	{
		public float r, g, b, a;

		public Slot(SlotData data, Bone bone)
		{
			Data = data;
			Bone = bone;
			SetToSetupPose();
		}

		public SlotData Data { get; private set; }
		public Bone Bone { get; private set; }
		public Attachment Attachment { get; set; }
		public float R { get { return r; } set { r = value; } }
		public float G { get { return g; } set { g = value; } }
		public float B { get { return b; } set { b = value; } }
		public float A { get { return a; } set { a = value; } }

		public void SetToSetupPose()
		{
			r = Data.R; g = Data.G; b = Data.B; a = Data.A;
		}

		public override string ToString() { return Data.Name; }
	}
}
