using UnityEngine;
using System.IO;

/// <summary>
/// Joins found image targets to their content: fetches the target's meta data, asks
/// GMAContentManager for the content and shows it once ready while the target is found.
/// </summary>
public class GMASceneManager : MonoBehaviour
{
	public GameObject contentHolder;
	public Camera fullScreenCamera;

	private string target;
	private bool targetFound;
	private GMAContent content;
	private bool showing;
	private bool blocked;

	// Implement singleton pattern
	private static GMASceneManager instance;
	public static GMASceneManager Instance ()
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
			Destroy(this);
		}
	}

	void Update ()
	{
		if (content != null && targetFound && content.ready && !showing)
		{
			showing = true;
			content.Show ();
		}
	}

	// While blocked (a fullscreen video), a newly found target is ignored.
	public void BlockNewContent ()
	{
		blocked = true;
	}

	public void UnblockNewContent ()
	{
		blocked = false;
	}

	public void TargetFound (string name)
	{
		GMALogger.Log ("[GMASceneManager.TargetFound] " + name + " blocked=" + blocked);
		if (blocked)
			return;

		// The previous content no longer takes the video player, even when its download ends later.
		if (content != null && content.id != name)
		{
			if (showing)
			{
				content.Hide ();
				showing = false;
			}
			content.current = false;
			content = null;
		}
		target = name;
		targetFound = true;

		GMADownloader.Instance ().Download ("http://content.example/recos/" + name + ".xml", (result) => {
			MetaDownloaded (name, ((WWW)result).text);
		}, (result) => {
			MetaDownloadError (name, (WWW)result);
		});
	}

	public void TargetLost (string name)
	{
		GMALogger.Log ("[GMASceneManager.TargetLost] " + name);
		if (name != target)
			return;

		targetFound = false;
		if (showing)
		{
			showing = false;
			content.Hide ();
			UIManager.Instance ().HideButtonPhone ();
			UIManager.Instance ().HideButtonWWW ();
			UIManager.Instance ().HideButtonShare ();
		}
	}

	// Saved as Files/<target>.meta, the file GMAContentManager.Start reads back.
	private void MetaDownloaded (string name, string data)
	{
		GMAMetaData meta = new GMAMetaData (name, data);
		Directory.CreateDirectory (Application.persistentDataPath + "/Files");
		File.WriteAllText (MetaPath (name), data);
		SetContent (meta);
	}

	private void MetaDownloadError (string name, WWW www)
	{
		GMALogger.Log ("[GMASceneManager.MetaDownloadError] " + www.url + " failed:" + www.error);
		if (!File.Exists (MetaPath (name)))
		{
			GMALogger.LogError ("[GMASceneManager.MetaDownloadError] No saved meta for " + name);
			return;
		}
		GMAMetaData meta = new GMAMetaData (name, File.ReadAllText (MetaPath (name)));
		meta.redownload = false;
		SetContent (meta);
	}

	private static string MetaPath (string name)
	{
		return Application.persistentDataPath + "/Files/" + name + ".meta";
	}

	// A target found since this meta was asked for takes precedence.
	private void SetContent (GMAMetaData meta)
	{
		if (meta.id != target)
			return;

		GMAContent next = GMAContentManager.Instance ().GetContent (meta);
		if (next != content)
		{
			content = next;
			showing = false;
		}
	}

	// Messages from GMATouchController
	public void SingleTap ()
	{
		if (content != null)
			content.HandleSingleTap ();
	}

	public void DoubleTap ()
	{
		if (content != null)
			content.HandleDoubleTap ();
	}
}
