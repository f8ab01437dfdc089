// Stand-in for the store and sign-in service (Steamworks): initialized, no network; call results are queued and delivered on RunCallbacks, which also runs at each frame step.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
	public static class SteamAPI
	{
		private static readonly List<KeyValuePair<ulong, object>> s_pending = new List<KeyValuePair<ulong, object>>();
		private static readonly Dictionary<ulong, ICallResult> s_listeners = new Dictionary<ulong, ICallResult>();
		private static ulong s_nextCall = 1;

		static SteamAPI()
		{
			Simulation.Updating += dt => RunCallbacks();
			Simulation.Resetting += () => { s_pending.Clear(); s_listeners.Clear(); };
		}

		public static bool IsInitialized { get { return true; } }

		/// <summary>Delivers each finished call to the CallResult waiting for it; a result nobody waits for is dropped.</summary>
		public static void RunCallbacks()
		{
			var ready = s_pending.ToArray();
			s_pending.Clear();
			foreach (var entry in ready)
			{
				ICallResult listener;
				if (s_listeners.TryGetValue(entry.Key, out listener))
				{
					s_listeners.Remove(entry.Key);
					listener.Deliver(entry.Value);
				}
			}
		}

		internal static SteamAPICall_t Queue(object result)
		{
			var call = new SteamAPICall_t(s_nextCall++);
			s_pending.Add(new KeyValuePair<ulong, object>(call.m_SteamAPICall, result));
			return call;
		}

		internal static void Listen(SteamAPICall_t call, ICallResult listener) { s_listeners[call.m_SteamAPICall] = listener; }
		internal static void Unlisten(ICallResult listener)
		{
			foreach (var key in new List<ulong>(s_listeners.Keys))
				if (s_listeners[key] == listener) s_listeners.Remove(key);
		}

		internal interface ICallResult
		{
			void Deliver(object result);
		}
	}

	public sealed class CallResult<T> : SteamAPI.ICallResult
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate m_func;
		private SteamAPICall_t m_call = SteamAPICall_t.Invalid;

		public CallResult(APIDispatchDelegate func = null) { m_func = func; }

		public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			// A missing handler is accepted here, whereas Steamworks.NET throws when neither the
			// constructor nor Set gave one.
			if (func != null) m_func = func;
			Cancel();
			m_call = hAPICall;
			if (hAPICall.m_SteamAPICall != 0) SteamAPI.Listen(hAPICall, this);
		}

		public void Cancel()
		{
			SteamAPI.Unlisten(this);
			m_call = SteamAPICall_t.Invalid;
		}

		void SteamAPI.ICallResult.Deliver(object result)
		{
			m_call = SteamAPICall_t.Invalid;
			// The I/O failure flag is always false here, unlike Steamworks, where a failed call
			// sets it.
			if (m_func != null && result is T) m_func((T)result, false);
		}
	}
}
