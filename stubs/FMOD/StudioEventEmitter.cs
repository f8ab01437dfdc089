// Stand-in for the FMOD integration for Unity (FMODUnity): the component playing one event, its parameters and attributes.
using System;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	public enum EmitterGameEvent { None, ObjectStart, ObjectDestroy }

	[Serializable]
	public class ParamRef
	{
		public string Name;
		public float Value;
	}

	public class EventRef : PropertyAttribute { }

	public class StudioEventEmitter : MonoBehaviour
	{
		[EventRef] public string Event = "";
		public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
		public EmitterGameEvent StopEvent = EmitterGameEvent.None;
		public bool AllowFadeout = true;
		public ParamRef[] Params = new ParamRef[0];
		// Each Play starts a fresh instance and leaves the previous one playing out, as for a one-shot event.
		public bool ForceOneShot;
		private EventInstance m_instance;

		public EventInstance EventInstance { get { return m_instance; } }

		protected virtual void Start()
		{
			if (PlayEvent == EmitterGameEvent.ObjectStart) Play();
			if (StopEvent == EmitterGameEvent.ObjectStart) Stop();
		}

		protected virtual void OnDestroy()
		{
			if (PlayEvent == EmitterGameEvent.ObjectDestroy) Play();
			if (StopEvent == EmitterGameEvent.ObjectDestroy) Stop();
		}

		// The event description would be fetched here; a path with no event is simply not played.
		public void Lookup() { }

		public void Play()
		{
			if (string.IsNullOrEmpty(Event)) return;
			if (ForceOneShot && m_instance != null)
			{
				m_instance.release();
				m_instance = null;
			}
			if (m_instance == null || !m_instance.isValid()) m_instance = RuntimeManager.CreateInstance(Event);
			foreach (var param in Params) m_instance.setParameterValue(param.Name, param.Value);
			m_instance.start();
		}

		public void Stop()
		{
			if (m_instance == null || !m_instance.isValid()) return;
			m_instance.stop(AllowFadeout ? STOP_MODE.ALLOW_FADEOUT : STOP_MODE.IMMEDIATE);
			m_instance.release();
			m_instance.clearHandle();
		}

		public bool IsPlaying()
		{
			if (m_instance == null || !m_instance.isValid()) return false;
			PLAYBACK_STATE state;
			m_instance.getPlaybackState(out state);
			return state != PLAYBACK_STATE.STOPPED;
		}

		public void SetParameter(string name, float value)
		{
			if (m_instance != null && m_instance.isValid()) m_instance.setParameterValue(name, value);
		}
	}
}
