using UnityEngine;
using System.Collections;

/// <summary>
/// Loads one asset from the platform's asset bundle and puts a copy of it under the scene
/// manager's contentHolder. onFinish is called in any case; go stays null when a step failed.
/// </summary>
public class GMAABLoader : MonoBehaviour
{
	public delegate void FinishHandler (GMAABLoader loader);

	public string assetBundlesPath;
	public string assetBundleName;
	public string assetName;
	public FinishHandler onFinish;
	public GameObject go;

	IEnumerator Start ()
	{
		// The folder GMAUnityModelContent.UnzipFile sorted the platform's file into.
		string url = assetBundlesPath + AssetBundles.Utility.GetPlatformName () + "Models/" + assetBundleName;
		GMALogger.Log ("[GMAABLoader.Start] Loading " + url);

		WWW www = new WWW (url);
		yield return www;

		AssetBundle bundle = string.IsNullOrEmpty (www.error) ? www.assetBundle : null;
		if (bundle == null)
		{
			GMALogger.LogError ("[GMAABLoader.Start] " + url + " failed:" + www.error);
		}
		else
		{
			GameObject asset = bundle.LoadAsset<GameObject> (assetName);
			if (asset == null)
			{
				GMALogger.LogError ("[GMAABLoader.Start] No asset " + assetName + " in " + url);
			}
			else
			{
				go = Instantiate (asset, GMASceneManager.Instance ().contentHolder.transform);
			}
			bundle.Unload (false);
		}

		if (onFinish != null)
		{
			onFinish (this);
		}
	}
}
