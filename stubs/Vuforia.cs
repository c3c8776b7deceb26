// Stand-in for the Vuforia SDK and the phone's camera: loads dataset files into image-target
// objects; the host plays the camera by changing a target's status. Only what this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace Vuforia
{
	public class VuforiaBehaviour : MonoBehaviour
	{
		public static VuforiaBehaviour Instance;
		private Action startedCallbacks;
		private bool running;

		void Awake ()
		{
			Instance = this;
		}

		// The stand-in camera starts at once.
		void Start ()
		{
			running = true;
			if (startedCallbacks != null)
				startedCallbacks ();
		}

		public void RegisterVuforiaStartedCallback (Action callback)
		{
			if (running)
				callback ();
			else
				startedCallbacks += callback;
		}
	}

	public static class VuforiaUnity
	{
		public enum StorageType { STORAGE_APP, STORAGE_APPRESOURCE, STORAGE_ABSOLUTE }
	}

	public class DataSet
	{
		public static bool Exists (string path, VuforiaUnity.StorageType storageType)
		{
			return File.Exists (path) && File.Exists (Path.ChangeExtension (path, ".dat"));
		}

		// Each <ImageTarget name="..."/> of the dataset's xml becomes a new object, still generically named.
		public bool Load (string path, VuforiaUnity.StorageType storageType)
		{
			XmlDocument xmlDoc = new XmlDocument ();
			xmlDoc.XmlResolver = null;
			try
			{
				xmlDoc.Load (path);
			}
			catch
			{
				return false;
			}
			foreach (XmlElement target in xmlDoc.GetElementsByTagName ("ImageTarget"))
				new GameObject ("New Game Object").AddComponent<ImageTargetBehaviour> ().TrackableName = target.GetAttribute ("name");
			return true;
		}
	}

	public class TrackerManager
	{
		public static TrackerManager Instance = new TrackerManager ();
		private ObjectTracker objectTracker = new ObjectTracker ();
		private StateManager stateManager = new StateManager ();

		public T GetTracker<T> () where T : class
		{
			return objectTracker as T;
		}

		public StateManager GetStateManager ()
		{
			return stateManager;
		}
	}

	public class ObjectTracker
	{
		public DataSet CreateDataSet ()
		{
			return new DataSet ();
		}

		public bool ActivateDataSet (DataSet dataSet)
		{
			return dataSet != null;
		}
	}

	public class StateManager
	{
		public IEnumerable<TrackableBehaviour> GetTrackableBehaviours ()
		{
			return Player.Objects.Select (o => o.GetComponent<TrackableBehaviour> ()).Where (tb => tb != null).ToList ();
		}
	}

	public interface ITrackableEventHandler
	{
		void OnTrackableStateChanged (TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public class TrackableBehaviour : MonoBehaviour
	{
		public enum Status { NOT_FOUND, UNKNOWN, UNDEFINED, DETECTED, TRACKED, EXTENDED_TRACKED }

		public string TrackableName;
		public Status CurrentStatus = Status.UNKNOWN;
		private List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler> ();

		public void RegisterTrackableEventHandler (ITrackableEventHandler handler)
		{
			handlers.Add (handler);
		}

		// Not Vuforia API: the camera's part, played by the host.
		public void ChangeStatus (Status newStatus)
		{
			Status previousStatus = CurrentStatus;
			CurrentStatus = newStatus;
			foreach (ITrackableEventHandler handler in handlers.ToList ())
				handler.OnTrackableStateChanged (previousStatus, newStatus);
		}
	}

	public class ImageTargetBehaviour : TrackableBehaviour
	{
	}
}
