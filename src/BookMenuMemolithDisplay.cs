/*
 * Full-screen memolith viewer. Assigning Sprite activates the object and sets the image. After
 * FadeInFinishedEvent sets m_in, left/right input moves through the arc's caught memoliths and
 * other key presses set the Animator's "out" flag. FadeOutFinishedEvent deactivates the object and
 * raises FadeOutFinished.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Pankapu;
using System.Linq;

namespace Pankapu
{
	public class BookMenuMemolithDisplay : MonoBehaviour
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
				// Navigation requires a current Memolith; without one, a left or right press may
				// instead reach the any-key branch and start the fade-out.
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
					// Input stays ignored from here until the next fade-in completes.
					m_in = false;
				}
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Steps one entry through MemolithArc.Order from the current Memolith, wrapping at both
		/// ends, and repeats until it reaches an entry whose ID is in CaughtMemoliths. It then
		/// makes that the current Memolith and shows its BookMenuVisual.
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
		/// Corrects one step past either end: with 5 entries, -1 becomes 4 and 5 becomes 0.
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
