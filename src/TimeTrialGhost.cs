/*
 * Replays a recorded time-trial run as a ghost, using a list of timed position samples. It moves
 * between the current sample and the next one based on TimeManager's elapsed time. The ghost is
 * shown only while the sample's part matches the game's current part. It despawns with an effect
 * at the end of the recording, or when the recorded part changes away from the part being played.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
	public class TimeTrialGhost : GameElement
	{
		public GameObject Body;

		public ParticleSystemController BodyFX;

		public GameObject DepopFX;
		
		private List<TimeManager.GhostPositionInfo> m_data;

		private int m_currentIndex;
		/// <summary>
		/// The code keeps m_nextIndex equal to m_currentIndex plus one, so the pair always spans
		/// one interval between samples.
		/// </summary>
		private int m_nextIndex = 1;

		private int m_currentPart = -1;

		private float m_currentVerticalSpeed = 0;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Body = null;
			BodyFX = null;
			DepopFX = null;
		}

		public void Initialize(List<TimeManager.GhostPositionInfo> data)
		{
			m_data = data;
			// TimeElapsed is divided by 1000, so it is treated as milliseconds and the sample
			// times as seconds.
			float timeElapsedInSecond = TimeManager.Singleton.TimeElapsed / 1000f;

			updateIndexes(timeElapsedInSecond);

			TimeManager.GhostPositionInfo a = m_data[m_currentIndex];
			// The interpolation factor is the number of seconds since the current sample, and
			// Vector2.Lerp clamps it to the range 0 to 1.
			this.Position = Vector2.Lerp(a.Position, data[m_nextIndex].Position, timeElapsedInSecond - a.Time);
			m_currentPart = a.Part;
		}

		public override void Run()
		{
			base.Run();

			// Once the depop effect is showing, the ghost stays frozen.
			if (DepopFX.activeSelf)
			{
				return;
			}

			Vector3 position = this.Position;
			
			float timeElapsedInSecond = TimeManager.Singleton.TimeElapsed / 1000f;
			updateIndexes(timeElapsedInSecond);

			TimeManager.GhostPositionInfo currentInfo = m_data[m_currentIndex];
			TimeManager.GhostPositionInfo nextInfo = m_data[m_nextIndex];

			// Depop happens when the last sample's time has been reached, or when the current
			// sample belongs to another part and the ghost has just moved into that part.
			if ((m_nextIndex == m_data.Count - 1 && timeElapsedInSecond >= nextInfo.Time)
					|| (currentInfo.Part != GameManager.Singleton.Part && m_currentPart != currentInfo.Part)
				)
			{
				if (Body.activeSelf) { 
					BodyFX.Stop();

					Body.SetActive(false);
					DepopFX.SetActive(true);
				}

				m_currentPart = currentInfo.Part;
			}
			else if (currentInfo.Part == GameManager.Singleton.Part)
			{
				if (!BodyFX.IsPlaying)
				{
					BodyFX.Play();
					BodyFX.gameObject.SetActive(true);
				}

				Body.SetActive(true);
				DepopFX.SetActive(false);

				float localtimeElapsedInSecond = timeElapsedInSecond - currentInfo.Time;

				if (localtimeElapsedInSecond < 0)
				{
					return;
				}

				float timeDifferenceInSecond = nextInfo.Time - currentInfo.Time;

				// When the part changes, vertical motion snaps to the interpolated height and its
				// speed resets, instead of carrying momentum across the cut.
				if (m_currentPart != currentInfo.Part)
				{
					m_currentVerticalSpeed = 0;

					position.y = Mathf.Lerp(currentInfo.Position.y, nextInfo.Position.y, localtimeElapsedInSecond / timeDifferenceInSecond);
				}
				else
				{
					// The acceleration is chosen from the gap to the next sample's height and the
					// current speed. This gives smoothed vertical motion, while x is still
					// linearly interpolated.
					float verticalAcceleration = ((nextInfo.Position.y - this.Position.y) / timeDifferenceInSecond - m_currentVerticalSpeed) / timeDifferenceInSecond;
					position.y += m_currentVerticalSpeed * Time.deltaTime + 0.5f * verticalAcceleration * Mathf.Pow(Time.deltaTime, 2);

					m_currentVerticalSpeed = (position.y - this.Position.y) / Time.deltaTime;
				}

				m_currentPart = currentInfo.Part;

				position.x = Mathf.Lerp(currentInfo.Position.x, nextInfo.Position.x, localtimeElapsedInSecond / timeDifferenceInSecond);

				this.Position = position;

				LookingToTheRight = nextInfo.Position.x >= currentInfo.Position.x;
			}
		}

		private void updateIndexes(float timeElapsedInSecond)
		{
			// The loop moves the pair forward until the next sample is not earlier than now. It
			// stops at the last pair, so indexing never goes past the end of the list.
			while (m_data[m_nextIndex].Time < timeElapsedInSecond && m_nextIndex < m_data.Count - 1)
			{
				m_currentIndex++;
				m_nextIndex++;
			}
		}
	}
}
