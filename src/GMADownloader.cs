using UnityEngine;
using System;
using System.Collections;

public class GMADownloader : MonoBehaviour
{
	public delegate float ProgressProvider ();

	// Implement singleton pattern
	private static GMADownloader instance;
	public static GMADownloader Instance ()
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

	/// <summary>
	/// Hands the finished WWW to onFinish, or to onError when it failed. Without onError the failure
	/// is only logged.
	/// </summary>
	public ProgressProvider Download (string url, Action<object> onFinish, Action<object> onError = null)
	{
		WWW www = new WWW (url);
		StartCoroutine (DownloadCoroutine (www, onFinish, onError));
		return () => www.progress;
	}

	private IEnumerator DownloadCoroutine (WWW www, Action<object> onFinish, Action<object> onError)
	{
		yield return www;

		if (!string.IsNullOrEmpty (www.error))
		{
			if (onError != null)
			{
				onError (www);
			}
			else
			{
				GMALogger.LogError ("[GMADownloader.Download] " + www.url + " failed:" + www.error);
			}
		}
		else
		{
			onFinish (www);
		}
	}
}
