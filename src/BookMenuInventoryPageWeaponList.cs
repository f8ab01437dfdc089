/*
 * Fills the nebula grid for one aegis and mirrors the result into the save data's nebula slots and
 * the Slots images. Setting Aegis rebuilds the content, while Undefined is stored without a
 * rebuild. populateChild hands each grid child its NebulaData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	public class BookMenuInventoryPageWeaponList : BookMenuBaseItemList<NebulaData>
	{		
		
		public Image[] Slots;

		private EAegisType m_aegis;
		public EAegisType Aegis
		{
			get { return m_aegis; }
			set
			{
				// Walks the caught groups in their stored order and, within each group, every
				// nebula of this aegis. Each match is written to the next slot index. For example,
				// caught groups [2, 5] with one matching nebula each put the group 2 nebula in
				// slot 0 and the group 5 nebula in slot 1.
				m_aegis = value;

				if(value != EAegisType.Undefined)
				{
					List<NebulaData> currentNebulaList = new List<NebulaData>();

					var nebulaArray = NebulaData.GetAll(EAegisType.Undefined);
					foreach(var nebulaGroup in GameDataManager.Singleton.CurrentData.CaughtNebulas)
					{
						foreach(var nebulaData in nebulaArray)
						{
							if(nebulaData.Aegis == m_aegis && nebulaData.Group == nebulaGroup)
							{
								GameDataManager.Singleton.CurrentData.SetNebulaAtSlot(m_aegis, currentNebulaList.Count, nebulaData.ID);
								currentNebulaList.Add(nebulaData);
							}
						}
					}

					
					PopulateContent(currentNebulaList.ToArray());

					// Each Slots image shows the nebula stored at that slot index, and slots with
					// no nebula are hidden.
					for(int i = 0; i < Slots.Length; i++)
					{
						if(GameDataManager.Singleton.CurrentData.HasNebulaAtSlot(value, i) == true)
						{
							int nebulaID = GameDataManager.Singleton.CurrentData.GetNebulaAtSlot(value, i);
							Slots[i].enabled = true;
							Slots[i].sprite = NebulaData.GetById(nebulaID).BookMenuVisual;
						}
						else
						{
							Slots[i].enabled = false;
						}
					}
				}
			}
		}
		
		protected override void populateChild(MenuElement child, NebulaData data, int childIndex, int contentIndexX, int contentIndexY)
		{
			base.populateChild(child, data, childIndex, contentIndexX, contentIndexY);
			(child as BookMenuInventoryPageWeaponListItem).Data = data;
		}
	}
}
