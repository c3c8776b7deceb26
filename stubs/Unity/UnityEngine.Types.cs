// Stand-in for the Unity engine (UnityEngine): values, device input, time, logging, the
// application and PlayerPrefs, with only the members this project calls, as on an Android phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2 (0, 0); } }
		public float magnitude { get { return (float)Math.Sqrt (x * x + y * y); } }

		public void Normalize ()
		{
			float m = magnitude;
			this = m > 1e-5f ? this / m : zero;
		}

		public static float Dot (Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
		public static Vector2 operator + (Vector2 a, Vector2 b) { return new Vector2 (a.x + b.x, a.y + b.y); }
		public static Vector2 operator - (Vector2 a, Vector2 b) { return new Vector2 (a.x - b.x, a.y - b.y); }
		public static Vector2 operator / (Vector2 a, float d) { return new Vector2 (a.x / d, a.y / d); }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 one { get { return new Vector3 (1, 1, 1); } }

		public override string ToString ()
		{
			return string.Format (CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", x + 0f, y + 0f, z + 0f);
		}
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public static Quaternion identity { get { return new Quaternion { w = 1 }; } }

		// Degrees about z, then x, then y, as Unity turns them.
		public static Quaternion Euler (float x, float y, float z)
		{
			double cx = Math.Cos (x * Math.PI / 360), sx = Math.Sin (x * Math.PI / 360);
			double cy = Math.Cos (y * Math.PI / 360), sy = Math.Sin (y * Math.PI / 360);
			double cz = Math.Cos (z * Math.PI / 360), sz = Math.Sin (z * Math.PI / 360);
			return new Quaternion {
				x = (float)(sx * cy * cz + cx * sy * sz),
				y = (float)(cx * sy * cz - sx * cy * sz),
				z = (float)(cx * cy * sz - sx * sy * cz),
				w = (float)(cx * cy * cz + sx * sy * sz)
			};
		}

		public override string ToString ()
		{
			return string.Format (CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", x + 0f, y + 0f, z + 0f, w + 0f);
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public static float Abs (float f) { return Math.Abs (f); }
		public static float Acos (float f) { return (float)Math.Acos (f); }
	}

	public static class Time
	{
		private static Stopwatch clock = Stopwatch.StartNew ();
		/// <summary>
		/// Set by Player.RunFrame each frame; in Unity this is read-only and set by the engine.
		/// </summary>
		public static float deltaTime;
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
	}

	public enum KeyCode { Escape }

	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

	// The host sets what the phone's sensors and keys report.
	public static class Input
	{
		public static DeviceOrientation deviceOrientation;
		public static Vector3 acceleration;
		public static HashSet<KeyCode> heldKeys = new HashSet<KeyCode> ();

		public static bool GetKey (KeyCode key) { return heldKeys.Contains (key); }
	}

	public static class Debug
	{
		/// <summary>
		/// Warnings and errors print the same as logs here, with no level or stack trace, unlike
		/// Unity's console.
		/// </summary>
		public static void Log (object message) { Console.WriteLine (message); }
		public static void LogWarning (object message) { Console.WriteLine (message); }
		public static void LogError (object message) { Console.WriteLine (message); }
	}

	public static class Application
	{
		/// <summary>
		/// A plain field that stays null until the host sets it, unlike Unity's read-only property.
		/// </summary>
		public static string persistentDataPath;

		// The phone's handler for the address.
		public static void OpenURL (string url) { Console.WriteLine ("OpenURL " + url); }

		/// <summary>
		/// Only sets Player.quit for the host to read, where Unity closes the player.
		/// </summary>
		public static void Quit () { Player.quit = true; }
	}

	// Kept in persistentDataPath/PlayerPrefs.txt, a "key<TAB>value" line each, so that they last from
	// one start to the next.
	public static class PlayerPrefs
	{
		private static string FilePath { get { return Application.persistentDataPath + "/PlayerPrefs.txt"; } }

		private static Dictionary<string, string> Read ()
		{
			Dictionary<string, string> prefs = new Dictionary<string, string> ();
			if (File.Exists (FilePath))
				foreach (string line in File.ReadAllLines (FilePath))
					prefs[line.Split ('\t')[0]] = line.Substring (line.IndexOf ('\t') + 1);
			return prefs;
		}

		private static void Write (Dictionary<string, string> prefs)
		{
			Directory.CreateDirectory (Application.persistentDataPath);
			File.WriteAllLines (FilePath, prefs.Select (p => p.Key + "\t" + p.Value));
		}

		public static string GetString (string key)
		{
			string value;
			return Read ().TryGetValue (key, out value) ? value : string.Empty;
		}

		public static void SetString (string key, string value)
		{
			Dictionary<string, string> prefs = Read ();
			// Each set rewrites the whole file, where Unity writes its preferences on Save or
			// quit.
			prefs[key] = value;
			Write (prefs);
		}

		public static void DeleteKey (string key)
		{
			Dictionary<string, string> prefs = Read ();
			prefs.Remove (key);
			Write (prefs);
		}
	}
}
