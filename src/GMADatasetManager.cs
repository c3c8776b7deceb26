/*
 * Once Vuforia starts, downloads the app's dataset list XML. Each DATASET entry's UPDATED number
 * is compared with the copy saved locally, and datasets that are new or newer are created or
 * downloaded again. A Dataset installs from an already extracted XML, else from a stored zip, else
 * by downloading the zip. It then extracts into Files/Datasets, loads into the ObjectTracker and
 * adds GMATrackableEventHandler to trackables that have no handler. ConfigDownloadedCoroutine
 * handles one dataset at a time by waiting on each one's ready flag. If the list cannot be
 * downloaded, the saved XML is used instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Vuforia;
using System.IO;

public class GMADatasetManager : MonoBehaviour
{
	public string appId;
	public Dictionary<string, Dataset> datasets = new Dictionary<string, Dataset>();

	public Text lblInfo;
	
	void Start ()
	{
		VuforiaBehaviour.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
	}

	void Update ()
	{

	}

	public void OnVuforiaStarted ()
	{
		DownloadDatasets ();
	}

	public void DownloadDatasets ()
	{
		// Download datasets from server
		lblInfo.text = "Загрузка данных...";
		lblInfo.gameObject.SetActive(true);

		// The first callback handles success and the second handles failure.
		GMADownloader.Instance().Download("http://content.example/apps/" + appId + ".xml", (result) => {
			ConfigDownloaded(result);
		},(result) => {
			ConfigDownloadError(result);
		});
	}
	
	// Error downloading app config xml
	public void ConfigDownloadError (object result)
	{
		if (result is WWW) 
		{
			WWW www = (WWW)result;
			GMALogger.Log("[GMADatasetManager.ConfigDownloadError] " + www.url + " failed:" + www.error);
	
			// Read config file
			Dictionary<string, uint> localConfig = ReadLocalConfig ();

			// In the offline path, unknown keys get a new Dataset. Known ones are downloaded again
			// when the saved value is greater than the one recorded at creation.
			foreach (string key in localConfig.Keys)
			{
				if (!datasets.ContainsKey(key))
				{
					datasets.Add(key, new Dataset(key, localConfig[key]));
				}
				else if (localConfig.ContainsKey(key) && localConfig[key] > datasets[key].updated)
				{
					Debug.Log("Redownload " + key);
					datasets[key].Redownload();
				}
			}

			lblInfo.gameObject.SetActive(false);
		}
	}

	public void ConfigDownloaded (object result)
	{
		GMALogger.Log("[GMADatasetManager.ConfigDownloaded] Config downloaded");

		
		if (result is WWW)
		{
			WWW www = (WWW)result;

			// StartCoroutine runs the coroutine up to its first yield right away. ReadLocalConfig
			// therefore reads the previous saved XML before the new one is written below, so the
			// comparison is old against new.
			StartCoroutine (ConfigDownloadedCoroutine(www.text));

			if (!Directory.Exists (Application.persistentDataPath + "/Files")) 
			{
				Directory.CreateDirectory (Application.persistentDataPath + "/Files");
			}
			
			string filePath = Application.persistentDataPath + "/Files/" + appId + ".xml";
			// The saved copy becomes the baseline for the next comparison and the offline
			// fallback.
			File.WriteAllBytes (filePath, www.bytes);
		}
	}
	
	public IEnumerator ConfigDownloadedCoroutine (string config)
	{
		// Parse xml
		Dictionary<string, uint> remoteConfig = ParseXml (config);

		// Read config file
		Dictionary<string, uint> localConfig = ReadLocalConfig ();

		yield return null;

		foreach (string key in remoteConfig.Keys)
		{
			Dataset dataSet = null;

			// If the Dataset constructor throws, dataSet stays null and the key is not added, so
			// creation is retried on the next frame.
			while (dataSet == null)
			{
				try{
					if (!datasets.ContainsKey(key))
					{
						dataSet = new Dataset(key, remoteConfig[key]);

						datasets.Add(key, dataSet);
					}
					else
					{
						dataSet = datasets[key];
					}

					// Example: remote 5 against local 3 triggers a download. A key missing from
					// the saved file does too. Redownload does nothing while the dataset is not
					// ready.
					if (!localConfig.ContainsKey(key) 
					    || (localConfig.ContainsKey(key) && remoteConfig[key] > localConfig[key]))
					{
						// Redownload dataset
						Debug.Log("Redownload " + key);
						dataSet.Redownload();
					}
				}catch{
					GMALogger.Log("Error " + key);
				}
				yield return null;
				
			}
			
			// Moving to the next key waits until this dataset has finished installing or has
			// failed.
			while (dataSet != null && !dataSet.ready)
			{
				yield return null;
			}
			
			yield return null;
		}

		lblInfo.gameObject.SetActive(false);
	}

	// Read config file
	public Dictionary<string, uint> ReadLocalConfig ()
	{
		// A missing file leaves an empty string. LoadXml throws on it, so ParseXml returns an
		// empty dictionary.
		string data = string.Empty;
		string filePath = Application.persistentDataPath + "/Files/" + appId + ".xml";
		if (File.Exists (filePath)) 
		{
			data = File.ReadAllText(filePath);	
		}
		else
		{
			Debug.Log("File not exist " + filePath);
		}
		return ParseXml (data);
	}

	private Dictionary<string, uint> ParseXml (string data)
	{
		Dictionary<string, uint> config = new Dictionary<string, uint> ();

		GMALogger.Log ("Parsing xml");
		GMALogger.Log(data);

		XmlDocument xmlDoc = new XmlDocument();
		// With no resolver, external resources referenced by the XML are not fetched while
		// loading.
		xmlDoc.XmlResolver = null;
		try{
			xmlDoc.LoadXml (data);
		}catch{
			GMALogger.Log("XML empty");
			return config;
		}

		XmlNodeList nodes = xmlDoc.GetElementsByTagName("DATASET");
		foreach (XmlNode node in nodes)
		{
			string name = string.Empty;
			if (node.SelectSingleNode("NAME") != null)
			{
				name = node.SelectSingleNode("NAME").InnerText;
			}

			// A missing or unparsable UPDATED counts as 0.
			uint updated = 0;
			if (node.SelectSingleNode("UPDATED") != null)
			{
				uint.TryParse(node.SelectSingleNode("UPDATED").InnerText, out updated);
			}

			// The first entry for a name wins. Example: "a" maps to Files/a.zip and
			// Files/Datasets/a.xml and is accepted. "../x" resolves above Files and is dropped.
			if (name != string.Empty && !config.ContainsKey(name) && IsDatasetNameWithinFolders(name))
			{
				config.Add (name, updated);
			}
		}
		foreach (string key in config.Keys)
		{
			GMALogger.Log(key + " = " + config[key]);
		}

		GMALogger.Log ("Parsing finished");

		return config;
	}

	private static bool IsDatasetNameWithinFolders (string name)
	{
		string filesFolder = Application.persistentDataPath + "/Files";
		return IsPathWithinFolder (filesFolder, name + ".zip")
			&& IsPathWithinFolder (filesFolder + "/Datasets", name + ".xml");
	}

	private static bool IsPathWithinFolder (string folder, string relativePath)
	{
		try
		{
			// The trailing separator stops a sibling folder such as "/FilesOther" from passing the
			// "/Files" prefix test.
			string basePath = Path.GetFullPath (folder).TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath (Path.Combine (folder, relativePath));
			return fullPath.StartsWith (basePath, System.StringComparison.Ordinal);
		}
		catch
		{
			// Any path that GetFullPath rejects is treated as outside the folder.
			return false;
		}
	}

	public class Dataset
	{
		public string id;
		/// <summary>
		/// The UPDATED value given at construction. ConfigDownloadError compares the saved file
		/// against it.
		/// </summary>
		public uint updated;
		/// <summary>
		/// Set once an install attempt finishes or a download fails. Redownload and
		/// ConfigDownloadedCoroutine both check it.
		/// </summary>
		public bool ready;

		public Dataset (string id, uint updated)
		{
			Debug.Log("Dataset constructor " + id);
			this.id = id;
			this.updated = updated;
			ready = false;

			// Sources are tried in order: extracted XML, then stored zip, then download.
			if (DataSet.Exists(Application.persistentDataPath + "/Files/Datasets/" + id + ".xml", VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
			{
				InstallDataset ();
			}
			// Try to unzip
			else if (System.IO.File.Exists (Application.persistentDataPath + "/Files/" + id + ".zip")) 
			{
				UnzipAndInstall ();
			}
			else
			{
				// Download
				DownloadAndInstall ();
			}
		}
		
		public void Redownload ()
		{
			// Returning while not ready keeps a second download from starting while one is still
			// in progress.
			if (!ready)
				return;

			ready = false;

			// Download
			DownloadAndInstall ();
		}

		private void InstallDataset ()
		{
			string datasetPath = Application.persistentDataPath + "/Files/Datasets/" + id + ".xml";

			ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
			
			DataSet dataSet = objectTracker.CreateDataSet();
			if (dataSet.Load(datasetPath, VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
			{
				if (!objectTracker.ActivateDataSet (dataSet))
				{
					Debug.LogError ("Problem");
				}
			}
			else
			{
				Debug.LogError("Failed to load data set " + datasetPath + ".");
				ready = true;
				return;
			}

			IEnumerable<TrackableBehaviour> tbs = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours(); 
			
			foreach (TrackableBehaviour tb in tbs)
			{
				string name = tb.TrackableName;
				
				// Change generic name to include trackable name
				if (tb.gameObject.GetComponent<ITrackableEventHandler>() != null)
					continue;
				else
					tb.gameObject.name = name;
				
				tb.gameObject.AddComponent<GMATrackableEventHandler>();
			}
			
			// ConfigDownloadedCoroutine waits for this flag, which a failed load or download also
			// sets, so the next dataset starts and a later Redownload can try again.
			ready = true;
		}

		private void UnzipAndInstall ()
		{
			string fileName = Application.persistentDataPath + "/Files/" + id + ".zip";
			string directoryName = Application.persistentDataPath + "/Files/Datasets";

			GMALogger.Log ("[Dataset.UnzipLoadedFile] Unziping " + fileName + " (" + directoryName  + ")");
			
			// Check directory
			if (!Directory.Exists (directoryName)) 
			{
				Directory.CreateDirectory (directoryName);
			}
			
			// Extracts into Files/Datasets, where InstallDataset looks for <id>.xml.
			zipit.UnZip (fileName, directoryName);
			GMALogger.Log ("[Dataset.UnzipLoadedFile] File unziped");

			// Try to install dataset
			InstallDataset ();
		}

		private void DownloadAndInstall ()
		{
			Debug.Log ("Download new dataset http://content.example/vuforia-zips/" + id + ".zip");
			GMADownloader.Instance().Download("http://content.example/vuforia-zips/" + id + ".zip", ((result) => {
				DatasetDownloaded(result);
			}), ((result) => {
				GMALogger.Log("[Dataset.DownloadAndInstall] " + ((WWW)result).url + " failed:" + ((WWW)result).error);
				// A failed download still sets ready, so the waiting coroutine moves on.
				ready = true;
			}));
		}

		private void DatasetDownloaded (object result)
		{
			Debug.Log ("Dataset downloaded!");

			if (result is WWW)
			{
				WWW www = (WWW)result;

				if (!Directory.Exists (Application.persistentDataPath + "/Files")) 
				{
					Directory.CreateDirectory (Application.persistentDataPath + "/Files");
				}
				
				string filePath = Application.persistentDataPath + "/Files/" + id + ".zip";
				// The zip is kept, so a later construction can extract it without downloading.
				File.WriteAllBytes (filePath, www.bytes);

				UnzipAndInstall ();
			}

		}
	}
}
