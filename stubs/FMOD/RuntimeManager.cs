// Stand-in for the FMOD integration for Unity (FMODUnity): the runtime's instances and VCAs, recorded (no sound).
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	public static class RuntimeManager
	{
		private static readonly Dictionary<string, VCA> s_vcas = new Dictionary<string, VCA>();

		static RuntimeManager() { Simulation.Resetting += Clear; }

		// Every instance created, in order.
		public static readonly List<EventInstance> CreatedInstances = new List<EventInstance>();

		public static EventInstance CreateInstance(string path)
		{
			var instance = new EventInstance(path);
			CreatedInstances.Add(instance);
			return instance;
		}

		// One VCA per path, so a volume set through one reference is read through every other.
		public static VCA GetVCA(string path)
		{
			VCA vca;
			if (!s_vcas.TryGetValue(path, out vca)) s_vcas[path] = vca = new VCA(path);
			return vca;
		}

		public static void Clear()
		{
			s_vcas.Clear();
			CreatedInstances.Clear();
		}
	}
}
