// Stand-in for Unity's player loop: simulated time, Update/FixedUpdate on the enabled behaviours of active
// objects, and coroutines resumed when their WaitForSeconds is over. The host drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		public const float FRAME_SECONDS = 0.02f;
		public static float time;
		private static List<Routine> routines = new List<Routine>();
		private static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		private class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public float resumeAt;
		}

		internal static MethodInfo Method(Type type, string name)
		{
			string key = type.FullName + "." + name;
			MethodInfo info;
			if (!methods.TryGetValue(key, out info))
				methods[key] = info = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return info;
		}

		// Runs the routine up to its first yield at once, as Unity does.
		internal static void Start(MonoBehaviour owner, IEnumerator body)
		{
			Routine routine = new Routine { owner = owner, body = body };
			routines.Add(routine);
			Resume(routine);
		}

		internal static void StopInactive()
		{
			routines.RemoveAll(r => !r.owner.gameObject.activeInHierarchy);
		}

		private static void Resume(Routine routine)
		{
			if (!routine.body.MoveNext())
				routines.Remove(routine);
			else
			{
				WaitForSeconds wait = routine.body.Current as WaitForSeconds;
				routine.resumeAt = time + (wait != null ? wait.seconds : 0f);
			}
		}

		public static void Frame()
		{
			time += FRAME_SECONDS;
			foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (!behaviour.enabled)
					continue;
				behaviour.Message("Update");
				behaviour.Message("FixedUpdate");
			}
			foreach (Routine routine in routines.ToArray())
				if (routines.Contains(routine) && time >= routine.resumeAt)
					Resume(routine);
		}

		// Runs frames until a whole frame starts and ends with no coroutine left (or the frame cap is reached).
		public static void RunUntilIdle(Action everyFrame = null, int maxFrames = 200000)
		{
			for (int frame = 0; frame < maxFrames; frame++)
			{
				bool idle = routines.Count == 0;
				Frame();
				if (everyFrame != null)
					everyFrame();
				if (idle && routines.Count == 0)
					return;
				if (frame % 100 == 99)
					System.Threading.Thread.Sleep(1);
			}
		}

		// Forgets every object and coroutine, for a new scene.
		public static void Reset()
		{
			routines.Clear();
			GameObject.roots.Clear();
			time = 0f;
		}
	}
}
