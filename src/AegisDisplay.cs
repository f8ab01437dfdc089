using System.Collections.Generic;
using Spine;
using Spine.Unity;

namespace Pankapu
{
	/// <summary> Display of an aegis </summary>
	public abstract class AegisDisplay : GameElement
	{
		/// <summary> Parent aegis </summary>
		public Aegis Aegis;

		/// <summary> Spine skeleton </summary>
		public SkeletonAnimation Body;
		
		/// <summary> Current skin </summary>
		private Skin m_currentSkin;

		/// <summary> Default skin to be replaced by the Level 01 skin ('Default' is a reserved name in Spine) </summary>
		private Skin m_defaultSkin;

		/// <summary> Skin based on the level </summary>
		private Skin m_levelSkin;

		private NebulaData m_equipedNebula;

		/// <summary> List of constructed skins (created only once) </summary>
		private Dictionary<NebulaData.ENabulaGroup, Skin> m_customSkins = new Dictionary<NebulaData.ENabulaGroup, Skin>();

		public enum ESpecialSkin
		{
			None,
			Dream,
			Nightmare
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.Aegis = null;
			this.Body = null;
			this.m_currentSkin = null;
			this.m_defaultSkin = null;
			this.m_levelSkin = null;
			this.m_equipedNebula = null;
			this.m_customSkins = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Display, OnNebulaChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Display, OnNebulaChangeEventHandler);
		}

		protected override void Start()
		{
			base.Start();

			// Nebula
			this.m_equipedNebula = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(this.Aegis.AegisType));

			// Must be read before the skin update, which relies on m_levelSkin and m_defaultSkin.
			this.m_defaultSkin = this.Body.Skeleton.Data.defaultSkin;
			this.updateLevelSkin();
			this.updateSkin();
			this.updateSkinSlots();
		}

		private void OnNebulaChangeEventHandler(PankapuEventArgs args)
		{
			NebulaChangeEvent e = args.Event as NebulaChangeEvent;
			this.m_equipedNebula = e.NewNebula;
			this.updateSkin();
		}

		protected virtual void updateSkin()
		{
			// Nebula skin
			if(this.m_equipedNebula)
			{
				// Nebula skin not already the custom skin of the character
				if(!this.m_customSkins.TryGetValue(this.m_equipedNebula.Group, out this.m_currentSkin))
				{
					List<Attachment> attachments = new List<Attachment>();
					List<string> names = new List<string>();
					this.m_currentSkin = new Skin(this.m_equipedNebula.Group.ToString());
					for (int i = 0; i < this.Body.Skeleton.Data.Slots.Count; i++)
					{
						// These lists are filled per slot, so names[j] lines up with
						// attachments[j].
						attachments.Clear();
						names.Clear();
						this.m_levelSkin.FindAttachmentsForSlot(i, attachments);
						this.m_levelSkin.FindNamesForSlot(i, names);
						for(int j = 0; j < attachments.Count; j++)
						{
							this.m_currentSkin.AddAttachment(i, names[j], attachments[j]);
						}
					}
					this.m_customSkins[this.m_equipedNebula.Group] = this.m_currentSkin;
				}
				// Slot overrides are written into the cached skin, so they persist for that group.
				this.updateSkinSlots();
			}
			else
			{
				// With no nebula the level skin itself is used.
				this.m_currentSkin = this.m_levelSkin;
			}

			// Add the skin
			this.Body.Skeleton.SetSkin(this.m_currentSkin);

			// Reset current animation if there is one (useful when a call to SetSkin will be done for the next frame)
			TrackEntry trackEntry = this.Body.state.GetCurrent(0);
			if(trackEntry != null)
			{
				float time = trackEntry.TrackTime;
				TrackEntry newEntry = this.Body.state.SetAnimation(0, trackEntry.Animation.Name, trackEntry.Loop);
				newEntry.TrackTime = time;
			}
		}

		public void UpdateSpecialSkinDisplay()
		{
				// The cache is cleared because cached skins copied the old level skin.
				m_customSkins.Clear();
				updateLevelSkin();
				updateSkin();
				updateSkinSlots();
		}

		/// <summary> Update the level skin with the levels or special skins </summary>
		private void updateLevelSkin()
		{
			// Level skin
			switch(PlayerPreferences.Singleton.SpecialSkin)
			{
				case ESpecialSkin.Dream : this.m_levelSkin = this.Body.Skeleton.Data.FindSkin("Dream"); break;
				case ESpecialSkin.Nightmare : this.m_levelSkin = this.Body.Skeleton.Data.FindSkin("Nightmare"); break;
				// Any value besides Dream or Nightmare uses "Level_01".
				default : this.m_levelSkin = this.Body.Skeleton.Data.FindSkin("Level_01"); break;
			}
		}

		/// <summary>
		/// Update the skin slots depending on the nebula
		/// </summary>
		protected abstract void updateSkinSlots();

		protected void updateSkinSlot(string slotName, string attachmentName)
		{
			if(this.m_defaultSkin == null)
			{
				return;
			}
			int slotIndex = this.Body.Skeleton.FindSlotIndex(slotName);
			Attachment attachment = null;
			if(this.m_equipedNebula)
			{
				string nebuladDotedName = this.m_equipedNebula.Group.ToString();
				// Nebula variant, else special skin variant, else "_default"; the nebula takes
				// priority.
				attachment = this.m_defaultSkin.GetAttachment(slotIndex, attachmentName + "_" + nebuladDotedName.ToLowerInvariant());
			}
			else if(PlayerPreferences.Singleton.SpecialSkin != ESpecialSkin.None)
			{
					string dotedName = PlayerPreferences.Singleton.SpecialSkin.ToString();
					attachment = this.m_defaultSkin.GetAttachment(slotIndex, attachmentName + "_" + dotedName.ToLowerInvariant());
			}
			else
			{
				attachment = this.m_defaultSkin.GetAttachment(slotIndex, attachmentName + "_default");
			}
			if(attachment != null)
			{
				// Stored under the "_default" name so slots keep the same attachment key whatever
				// variant is equipped; when no variant is found the existing attachment stays.
				this.m_currentSkin.AddAttachment(slotIndex, attachmentName + "_default", attachment);
			}
		}
	}
}
