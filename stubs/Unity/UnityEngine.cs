// Stand-in for the Unity engine (UnityEngine): the scene's objects and components and the
// player's frame loop, with only the members this project calls. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		// Takes effect at the end of the frame.
		public static void Destroy (Object obj)
		{
			if (obj != null)
				Player.destroyQueue.Add (obj);
		}

		public static void DestroyImmediate (Object obj)
		{
			if (obj != null)
				obj.Kill ();
		}

		// Copies the object (name, active state, local transform) under parent, as a prefab is copied.
		public static GameObject Instantiate (GameObject original, Transform parent)
		{
			GameObject copy = new GameObject (original.name + "(Clone)");
			copy.transform.SetParent (parent);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localScale = original.transform.localScale;
			copy.transform.localRotation = original.transform.localRotation;
			copy.SetActive (original.activeSelf);
			return copy;
		}

		internal virtual void Kill ()
		{
			destroyed = true;
		}

		// A destroyed object equals null, as in Unity.
		public static bool operator == (Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals (a, b);
		}

		public static bool operator != (Object a, Object b) { return !(a == b); }
		public static implicit operator bool (Object obj) { return obj != null; }
		public override bool Equals (object other) { return ReferenceEquals (this, other); }
		public override int GetHashCode () { return base.GetHashCode (); }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T> ()
		{
			return gameObject.GetComponent<T> ();
		}

		internal override void Kill ()
		{
			base.Kill ();
			gameObject.components.Remove (this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Camera : Behaviour
	{
	}

	public class Material : Object
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		// Runs the coroutine at once up to its first yield.
		public void StartCoroutine (IEnumerator routine)
		{
			Player.Step (new Player.Routine { owner = this, body = routine });
		}

		// Calls this script's method of that name that takes the arguments, as Unity calls its
		// messages (Awake, Start, Update, SendMessage); an exception is logged, as Unity does.
		internal bool Send (string method, params object[] args)
		{
			foreach (MethodInfo m in GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				ParameterInfo[] p = m.GetParameters ();
				if (m.Name != method || p.Length > args.Length || (p.Length == 1 && !p[0].ParameterType.IsInstanceOfType (args[0])))
					continue;
				try
				{
					IEnumerator routine = m.Invoke (this, p.Length == 0 ? null : args) as IEnumerator;
					if (routine != null)
						StartCoroutine (routine);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogError (e.InnerException);
				}
				return true;
			}
			return false;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> children = new List<Transform> ();
		public Transform parent { get; private set; }
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public void SetParent (Transform newParent)
		{
			if (parent != null)
				parent.children.Remove (this);
			parent = newParent;
			if (parent != null)
				parent.children.Add (this);
		}

		public IEnumerator GetEnumerator ()
		{
			return children.ToList ().GetEnumerator ();
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component> ();
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject (string name)
		{
			this.name = name;
			activeSelf = true;
			transform = AddComponent<Transform> ();
			Player.objects.Add (this);
		}

		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public T AddComponent<T> () where T : Component, new ()
		{
			T component = new T ();
			component.gameObject = this;
			component.name = name;
			components.Add (component);
			if (component is MonoBehaviour)
				(component as MonoBehaviour).Send ("Awake");
			return component;
		}

		public T GetComponent<T> ()
		{
			return components.OfType<T> ().FirstOrDefault ();
		}

		public void SetActive (bool value)
		{
			activeSelf = value;
		}

		public void SendMessage (string methodName, SendMessageOptions options)
		{
			Send (methodName, options);
		}

		public void SendMessage (string methodName, object value, SendMessageOptions options)
		{
			Send (methodName, options, value);
		}

		private void Send (string methodName, SendMessageOptions options, params object[] args)
		{
			bool received = false;
			foreach (MonoBehaviour script in components.OfType<MonoBehaviour> ().ToList ())
				received |= script.Send (methodName, args);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError ("SendMessage " + methodName + " has no receiver!");
		}

		internal override void Kill ()
		{
			transform.SetParent (null);
			foreach (Transform child in transform)
				child.gameObject.Kill ();
			foreach (Component component in components.ToList ())
				component.Kill ();
			base.Kill ();
			Player.objects.Remove (this);
		}
	}

	// Not Unity API: what the host example needs to play the Unity player's part.
	public static class Player
	{
		internal class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public int frame;
		}

		internal static List<GameObject> objects = new List<GameObject> ();
		internal static List<Object> destroyQueue = new List<Object> ();
		private static List<Routine> routines = new List<Routine> ();
		private static int frame;
		public static bool quit;

		public static IEnumerable<GameObject> Objects { get { return objects.ToList (); } }

		// Start once before the first Update, Update for enabled scripts of active objects, then
		// the coroutines whose wait is over, then the frame's Destroy calls.
		public static void RunFrame (float deltaTime)
		{
			frame++;
			Time.deltaTime = deltaTime;
			List<MonoBehaviour> scripts = objects.Where (o => o.activeInHierarchy)
				.SelectMany (o => o.components.OfType<MonoBehaviour> ()).Where (s => s.enabled).ToList ();
			foreach (MonoBehaviour script in scripts.Where (s => !s.started).ToList ())
			{
				script.started = true;
				script.Send ("Start");
			}
			foreach (MonoBehaviour script in scripts.Where (s => !s.destroyed))
				script.Send ("Update");
			foreach (Routine routine in routines.ToList ())
			{
				WWW www = routine.body.Current as WWW;
				if (routine.frame < frame && (www == null || www.isDone))
				{
					routines.Remove (routine);
					Step (routine);
				}
			}
			foreach (Object obj in destroyQueue.ToList ())
				obj.Kill ();
			destroyQueue.Clear ();
		}

		// A coroutine ends with its script.
		internal static void Step (Routine routine)
		{
			if (routine.owner == null)
				return;
			try
			{
				if (!routine.body.MoveNext ())
					return;
			}
			catch (Exception e)
			{
				Debug.LogError (e);
				return;
			}
			routine.frame = frame;
			routines.Add (routine);
		}

		// Destroys every object and resets the stand-ins' state, so that a fresh scene can load.
		public static void Unload ()
		{
			foreach (GameObject obj in objects.ToList ())
				obj.Kill ();
			routines.Clear ();
			destroyQueue.Clear ();
			quit = false;
			Input.deviceOrientation = DeviceOrientation.Unknown;
			Input.acceleration = new Vector3 ();
			Input.heldKeys.Clear ();
		}
	}
}
