/*
 * Keeps the state of one downloadable content item: its id, stored file name and extension, and
 * the flags that track loading, errors and visibility. DownloadFinished saves the received bytes
 * as Files/<fileName><fileExt> under the persistent data path, and Destroy later removes that file
 * along with the item's folder and .meta file. GMAContentManager builds the video, model and unity
 * model variants through their (meta, bool) constructors. Those variants replace the empty virtual
 * members Show, tap handling and Refresh.
 */
using UnityEngine;
using System;
using System.IO;
using Vuforia;

public class GMAContent
{
	public enum ContentType {video, model};

	public string id;
	public string fileName;
    public string fileExt;
	public ContentType type;
	public string contentPath;
	public bool ready;
	private bool refreshing;

	public bool error;
	public bool current;
	public bool remoteDownloading;
	
	public long lastUsedTime;
	public bool shouldHide;

	// Meta data
	public GMAMetaData meta;

	public GMADownloader.ProgressProvider DownloadProgress;
	
	public GMAContent ()
	{
		ready = false;
	}
	
	public GMAContent (GMAMetaData meta)
	{
		ready = false;
	}

	public virtual void Refresh (GMAMetaData meta)
	{
		ready = false;

	}

	public virtual void DownloadFinished (object result)
	{
		// A result of any other type is ignored, so nothing is written.
		if (result is WWW)
		{
			WWW www = (WWW)result;

			GMALogger.Log ("[GMAContent.DownloadFinished] File downloaded " + fileName + fileExt);

			string filePath = Application.persistentDataPath + "/Files/" + fileName + fileExt;
			GMALogger.Log ("[GMAContent.DownloadFinished] Write path " + filePath);
	
			// An earlier copy under the same name is removed first. The Files folder is then
			// created if it is absent, because WriteAllBytes cannot create missing directories.
			if (File.Exists (filePath)) 
			{
				GMALogger.Log ("[GMAContent.DownloadFinished] File exist");
				File.Delete (filePath);
			} 

			// Check directory
			if (!Directory.Exists (Application.persistentDataPath + "/Files"))
			{
				Directory.CreateDirectory (Application.persistentDataPath + "/Files");
			}

			File.WriteAllBytes (filePath, www.bytes);
		}
	}
	
	public virtual void DownloadError (object result)
	{
		if (result is WWW)
		{
			WWW www = (WWW)result;
			GMALogger.Log ("[GMAContent.DownloadError] " + www.url + " failed:" + www.error);
		}
	}

	public virtual void Show ()
	{

	}
	
	public virtual void Hide ()
	{
		// The scene manager is unblocked only when this item is marked current, so hiding any
		// other item leaves the block in place.
		if (current)
		{
			GMASceneManager.Instance ().UnblockNewContent ();
		}
	}

	public virtual void HandleDoubleTap()
	{

	}
	
	public virtual void HandleSingleTap()
	{
		
	}

	private float Progress ()
	{
		return 0;
	}

	/// <summary>
	/// Removes everything stored for this item: the Files/&lt;id&gt; folder, the main file, and the
	/// &lt;id&gt;.meta file that GMAContentManager.Start reads back. Paths that do not exist
	/// are skipped.
	/// </summary>
	public virtual void Destroy ()
	{
		string path = Application.persistentDataPath + "/Files/" + id;
		GMALogger.LogWarning ("[GMAContent.Destroy] Delete directory " + path);
		if (Directory.Exists (path)) 
		{
			// The delete is recursive, so subfolders and their files go too.
			Directory.Delete (path, true);
		}

		path = Application.persistentDataPath + "/Files/" + fileName + fileExt;
		GMALogger.LogWarning ("[GMAContent.Destroy] Delete file " + path);
		if (File.Exists (path)) 
		{
			File.Delete (path);
		}

		path = Application.persistentDataPath + "/Files/" + id + ".meta";
		GMALogger.LogWarning ("[GMAContent.Destroy] Delete file " + path);
		if (File.Exists (path)) 
		{
			File.Delete (path);
		}
	}
}
