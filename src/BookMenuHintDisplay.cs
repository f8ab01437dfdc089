/*
 * Pages through the hints the player has seen, ordered by ascending ID. On enable it copies and
 * sorts the seen hint IDs and shows the first. Left and right move through the list with
 * wrap-around, and Cancel deactivates the object, which raises Disabled from OnDisable.
 * displayHint fills every widget from one HintData and remembers it as the current hint.
 */
using UnityEngine;
using Pankapu;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Pankapu
{
	public class BookMenuHintDisplay : MonoBehaviour
	{
		#region Public Attributes

		public Image Background;
		public Image Image;
		public Text Title;
		public Text Text;

		/// <summary>
		/// Backgrounds and TitleColors are both indexed by the hint's Color value cast to int, so
		/// their order must follow that enum.
		/// </summary>
		public Sprite[] Backgrounds;
		public Color[] TitleColors;

		#endregion

		#region Events

		public event EventHandler Disabled;

		#endregion

		#region Private Attributes

		HintData m_hint;
		List<int> m_seenHints = new List<int>();

		#endregion
		#region Unity
		void OnEnable()
		{
			// The list is rebuilt on every enable, so hints seen since the last opening are
			// included and the display restarts at the lowest ID.
			m_seenHints.Clear();
			foreach(int id in GameDataManager.Singleton.CurrentData.SeenHints)
				m_seenHints.Add(id);
			m_seenHints.Sort();
			displayHint(HintData.GetById(m_seenHints[0]));
		}

		void OnDisable()
		{
			if(Disabled != null)
				Disabled(this, new EventArgs());
		}

		void Update()
		{
			if(PlayerPreferences.InterfaceInput.MoveLeft.WasPressed == true)
			{
				navigate(-1);
			}
			else
			if(PlayerPreferences.InterfaceInput.MoveRight.WasPressed == true)
			{
				navigate(1);
			}
			else
			if(PlayerPreferences.InterfaceInput.Cancel.WasPressed == true)
			{
				gameObject.SetActive(false);
			}
		}
		#endregion

		#region Private Methods

		void navigate(int direction)
		{
			// Finds the current hint's position, then wraps: with 3 hints, moving right from index
			// 2 gives 0 and moving left from 0 gives 2.
			int index = m_seenHints.LastIndexOf(m_hint.ID);
			if(direction > 0 && index == m_seenHints.Count-1)
				index = 0;
			else
			if(direction < 0 && index == 0)
				index = m_seenHints.Count-1;
			else
				index += direction;
			displayHint(HintData.GetById(m_seenHints[index]));

		}

		void displayHint(HintData hint)
		{
			m_hint = hint;
			Background.sprite = Backgrounds[(int)hint.Color];
			Image.sprite = hint.Visual;
			Title.color = TitleColors[(int)hint.Color];
			Title.text = hint.LocalizedName;
			Text.text = hint.LocalizedDescription;
		}

		#endregion
	}
}
