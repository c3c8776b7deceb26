/*
 * Singleton component that caches content objects by meta id and keeps the stored content small.
 * Start scans Files for .meta files and rebuilds an object for each one by its meta type. It
 * restores each item's last-used time from PlayerPrefs, keyed by id, and keeps existedContents
 * sorted oldest first. GetContent returns the cached or a new object, moves it to the end of that
 * list and stamps its time. DeleteOldContent then evicts items from the front while the measured
 * size is over 100 and more than three items remain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GMAContentManager : MonoBehaviour
{
	/// <summary>
	/// It starts as an empty item with no id, so the first GetContent call never matches it.
	/// </summary>
	private GMAContent lastRequestedContent = new GMAContent ();
	private Dictionary<string, GMAContent> downloadedContent = new Dictionary<string, GMAContent> ();

	/// <summary>
	/// Oldest item first: DeleteOldContent evicts from index 0.
	/// </summary>
	public List<GMAContent> existedContents = new List<GMAContent>();

	// Implement singleton pattern
	private static GMAContentManager instance;
	public static GMAContentManager Instance ()
	{
		return instance;
	}

	private void Awake ()
	{
		if (instance == null) 
		{
			instance = this;	
		} 
		else
		{
			// Only this extra component is removed. Its GameObject stays.
			Destroy(this);
		}
	}

	public Material standardMaterial;
	public Material transparentMaterial;

	// Use this for initialization
	void Start ()
	{
		GMALogger.LogWarning ("[GMAContentManager.ReadLocalMetas] ");
		if (System.IO.Directory.Exists (Application.persistentDataPath + "/Files")) 
		{
			string[] files = System.IO.Directory.GetFiles (Application.persistentDataPath + "/Files/");
			GMALogger.Log("Found " + files.Length + " files");

			for (int i = 0; i < files.Length; i++) {
				try
				{
					string fileName = files[i];
					// For a name without a dot, LastIndexOf returns -1 and Substring throws. The
					// empty catch then skips that file.
					string fileExt = fileName.Substring(fileName.LastIndexOf("."));

					// Try to read meta file
					if (fileExt != ".meta")
						continue;
					
					// Calculated nessensary data: id, fileName
					string id = fileName.Substring(fileName.LastIndexOf("/")+1);
					// Example: ".../Files/abc.meta" becomes "abc.meta", then "abc".
					id = id.Substring(0,id.LastIndexOf("."));
					GMALogger.Log(id + fileExt);

					long lastUsedTime = 0;
					// TryParse leaves 0 when the key is missing or unreadable, so such items sort
					// to the front and are evicted first.
					long.TryParse(PlayerPrefs.GetString(id), out lastUsedTime);

					string data = System.IO.File.ReadAllText (fileName);
					GMAMetaData meta = new GMAMetaData (id, data);
					meta.redownload = false;
					
					// If the type matches none of the three checks below, a plain GMAContent is
					// kept.
					GMAContent content = new GMAContent();
					if (meta.type == GMAMetaData.Type.video)
					{
						content = new GMAVideoContent (meta, false);
					}
					if (meta.type == GMAMetaData.Type.model)
					{
						content = new GMAModelContent (meta, false);
					}
					if (meta.type == GMAMetaData.Type.unitymodel)
					{
						content = new GMAUnityModelContent (meta, false);
					}

					content.lastUsedTime = lastUsedTime;
					downloadedContent.Add (meta.id, content);
					
					int j = 0;
					// This is an insertion sort by lastUsedTime. With stored times [5, 9] and a
					// new 7, j stops at 1 and the list becomes [5, 7, 9]. An equal time is placed
					// before the existing entry.
					while (j < existedContents.Count && existedContents[j].lastUsedTime < content.lastUsedTime)
						j++;
					
					if (j < existedContents.Count)
						existedContents.Insert(j, content);
					else existedContents.Add(content);
				}
				catch {}
			}
		}
		
		DeleteOldContent ();
	}

	private void DeleteOldContent ()
	{
		// Ensure that we have 3 files in the storage
		float contentSize = MemoryInfo.CalculateContentSize ();
		while (contentSize > 100)
		{
			// Eviction stops at three items even if the size is still above the limit.
			if (existedContents.Count <= 3)
				break;
			
			// The id is read before RemoveAt. Deleting the PlayerPrefs key means a stale time
			// cannot be restored for it later.
			PlayerPrefs.DeleteKey (existedContents[0].id);
			existedContents[0].Destroy ();
			downloadedContent.Remove(existedContents[0].id);
			existedContents.RemoveAt(0);
			contentSize = MemoryInfo.CalculateContentSize ();
			
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public GMAContent GetContent (GMAMetaData meta)
	{
		GMALogger.Log ("[GMAContentManager.GetContent] " + meta.id + " " + meta.type);
		// A repeat request for the same id skips the lookup and Refresh and reuses the previous
		// object.
		if (meta.id != lastRequestedContent.id) 
		{
			if (downloadedContent.ContainsKey(meta.id))
			{
				GMAContent content = downloadedContent[meta.id];
				content.Refresh (meta);
				lastRequestedContent = content;
			}
			else
			{
				GMAContent content  = new GMAContent();
				if (meta.type == GMAMetaData.Type.video)
				{
					content = new GMAVideoContent (meta, true);
				}
				if (meta.type == GMAMetaData.Type.model)
				{
					content = new GMAModelContent (meta, true);
				}
				if (meta.type == GMAMetaData.Type.unitymodel)
				{
					content = new GMAUnityModelContent (meta, true);
				}
				
				lastRequestedContent = content;
				downloadedContent.Add (meta.id, lastRequestedContent);
			}
		}
		
		if (lastRequestedContent  != null)
		{
			Debug.LogWarning ("[GMAContentManager.GetContent] " + existedContents.Count);
			// The item is moved to the end, marking it as the most recently used.
			if (existedContents.Contains(lastRequestedContent))
			{
				existedContents.Remove(lastRequestedContent);
			}
			existedContents.Add(lastRequestedContent);
			
			// ToFileTimeUtc gives a long count of 100-nanosecond intervals, stored as text that
			// Start reads back with long.TryParse.
			PlayerPrefs.SetString (lastRequestedContent.id, DateTime.UtcNow.ToFileTimeUtc().ToString());
			// The item just requested sits at the end of the list, so eviction reaches it last.
			DeleteOldContent ();			
		}
		return lastRequestedContent;
	}
}
