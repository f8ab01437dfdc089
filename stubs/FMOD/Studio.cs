// Stand-in for the FMOD Studio API (FMOD, FMOD.Studio): event instances and VCAs that record what is asked of them (no sound).
using System.Collections.Generic;

namespace FMOD
{
	public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_EVENT_NOTFOUND }
}

namespace FMOD.Studio
{
	public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

	public enum STOP_MODE { ALLOW_FADEOUT, IMMEDIATE }

	public class EventInstance
	{
		private readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();
		private PLAYBACK_STATE m_state = PLAYBACK_STATE.STOPPED;
		private bool m_valid = true;

		public EventInstance(string path) { Path = path; }

		public string Path { get; private set; }
		// What was asked of the instance, for the tests.
		public int StartCount { get; private set; }
		public STOP_MODE? LastStopMode { get; private set; }
		public bool Released { get; private set; }

		public RESULT start()
		{
			if (!m_valid) return RESULT.ERR_INVALID_HANDLE;
			StartCount++;
			m_state = PLAYBACK_STATE.PLAYING;
			return RESULT.OK;
		}

		// Nothing is heard, so a fade-out is over at once.
		public RESULT stop(STOP_MODE mode)
		{
			if (!m_valid) return RESULT.ERR_INVALID_HANDLE;
			LastStopMode = mode;
			m_state = PLAYBACK_STATE.STOPPED;
			return RESULT.OK;
		}

		// A released instance goes on playing until it stops; its handle stays usable until cleared.
		public RESULT release()
		{
			Released = true;
			return RESULT.OK;
		}

		public void clearHandle() { m_valid = false; }

		public bool isValid() { return m_valid; }

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			state = m_state;
			return m_valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT setParameterValue(string name, float value)
		{
			if (!m_valid) return RESULT.ERR_INVALID_HANDLE;
			m_parameters[name] = value;
			return RESULT.OK;
		}

		public RESULT getParameterValue(string name, out float value, out float finalvalue)
		{
			m_parameters.TryGetValue(name, out value);
			finalvalue = value;
			return m_valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}
	}

	public class VCA
	{
		private float m_volume = 1f;

		public VCA(string path) { Path = path; }

		public string Path { get; private set; }

		public RESULT setVolume(float volume)
		{
			m_volume = volume;
			return RESULT.OK;
		}

		public RESULT getVolume(out float volume, out float finalvolume)
		{
			volume = finalvolume = m_volume;
			return RESULT.OK;
		}
	}
}
