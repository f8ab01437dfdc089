/*
 * Shows a full-screen picture. Once its fade-in completes, left/right input steps through the
 * caught memoliths of one arc, and other key presses start the fade-out. Assigning Sprite
 * activates the object and sets the image. Update ignores input until FadeInFinishedEvent sets
 * m_in. FadeOutFinishedEvent deactivates the object and raises FadeOutFinished.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Pankapu;
using System.Linq;

namespace Pankapu
{
	public class BookMenuFullscreenImage : MonoBehaviour
	{
		#region Events

		public event EventHandler FadeOutFinished;

		#endregion

		#region Public Properties

		public Sprite Sprite
		{
			set
			{
				gameObject.SetActive(true);
				Image.sprite = value;
			}
		}

		#endregion
		
		#region Public Attributes

		public Animator Animator;
		public Image Image;
		public MemolithArcData MemolithArc;
		public MemolithData Memolith;

		#endregion

		#region Private Attributes

		private bool m_in;
		
		#endregion

		#region Unity

		void Update()
		{
			if (m_in == true)
			{
				// Arc navigation needs a Memolith to be set; without one, a left or right press
				// can fall through to the any-key branch below.
				if(PlayerPreferences.InterfaceInput.MoveLeft.WasPressed == true && Memolith)
				{
					navigateInArc(-1);
				}
				else
				if(PlayerPreferences.InterfaceInput.MoveRight.WasPressed == true && Memolith)
				{
					navigateInArc(1);
				}
				else
				if (Input.anyKeyDown == true)
				{
					Animator.SetBool("out", true);
					// Clearing m_in blocks further input until the next fade-in sets it again.
					m_in = false;
				}
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Starts from the current Memolith's position in MemolithArc.Order and steps one entry,
		/// wrapping at both ends. It keeps stepping the same way until it reaches an entry whose ID
		/// is in CaughtMemoliths, then shows that entry's BookMenuVisual.
		/// </summary>
		private void navigateInArc(int direction)
		{
			int index = Array.IndexOf(MemolithArc.Order, Memolith);
			index += direction;
			checkIndex(ref index);
			var data = GameDataManager.Singleton.CurrentData;
			while(data.CaughtMemoliths.Contains(MemolithArc.Order[index].ID) == false)
			{
				index += direction;
				checkIndex(ref index);
			}
			Memolith = MemolithArc.Order[index];

			Image.sprite = Memolith.BookMenuVisual;
		}

		/// <summary>
		/// Wraps an index that is one step outside the array: with 5 entries, -1 becomes 4 and 5
		/// becomes 0.
		/// </summary>
		private void checkIndex(ref int index)
		{
			if(index < 0)
				index = MemolithArc.Order.Length-1;
			if(index == MemolithArc.Order.Length)
				index = 0;
		}

		private void FadeInFinishedEvent()
		{
			m_in = true;
		}

		private void FadeOutFinishedEvent()
		{
			gameObject.SetActive(false);
			if(FadeOutFinished != null)
				FadeOutFinished(this, new EventArgs());
		}
		#endregion

	}
}
