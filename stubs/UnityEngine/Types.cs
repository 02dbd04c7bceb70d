// Stand-in for the small Unity engine types the game's scripts use: vectors, assets, Resources (no art ships:
// each load is a blank placeholder named by its path), Debug, Screen, Application, BoxCollider, audio, attributes.
using System;
using System.IO;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;
		/// <summary>
		/// Unity converts the angles into a rotation; this stub only stores them.
		/// </summary>
		public static Quaternion Euler(float x, float y, float z) { return new Quaternion { eulerAngles = new Vector3(x, y, z) }; }
	}

	public class Texture : Object { }
	public class AudioClip : Object { }

	// No sound device here: playing a clip does nothing.
	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip) { }
	}

	public class BoxCollider : Behaviour { }

	public class WaitForSeconds
	{
		public float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	public static class Resources
	{
		/// <summary>
		/// Unity gives null for a missing asset; this stub always returns a new blank object named
		/// by the path.
		/// </summary>
		public static T Load<T>(string path) where T : Object, new() { return new T { name = path }; }
		public static Object Load(string path) { return Load<Texture>(path); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed size here, where Unity reports the real screen.
		/// </summary>
		public static int width = 640;
		public static int height = 960;
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GinseiShogi");
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}
}
