/*
 * Gets a zipped model bundle for one content item, sorts its platform files into subfolders and
 * loads a prefab from it through a GMAABLoader. The download path is the same as for OBJ models:
 * the constructor and Refresh pick a remote download or the local zip, and ModelDownloaded
 * extracts only content marked current. UnzipFile extracts into a folder named by id and moves
 * files whose path mentions a platform into AndroidModels or iOSModels. FileUnzipped then starts
 * LoadModel, and ModelLoaded stores the loaded object hidden and sets `ready`.
 */
using UnityEngine;
using System;
using System.Linq;
using System.IO;





public class GMAUnityModelContent : GMAContent {

	/// <summary>
	/// The single loaded prefab instance; Show and Hide toggle it, and it is replaced on each load.
	/// </summary>
	private GameObject model;

	public GMAUnityModelContent(GMAMetaData meta,bool curr = false) {
		if(meta == null) return;

        GMALogger.Log("[GMAUnityModelContent.Constructor] " + meta.id);

		this.meta = meta;
		ready = false;
		type = ContentType.model;
		id = meta.id;
		fileName = id;
		fileExt = ".zip";
		current = curr;

		//Check wether new model version is available or local one can be used
		if(meta.redownload) {
			DownloadRemote ();
		} else {
			DownloadLocal();
		}
	}

	public override void Refresh(GMAMetaData meta) {
        GMALogger.Log("[GMAUnityModelContent.Refresh] " + id);
		if(meta == null) return;

		ready = false;
		current = true;
		//Check wether new model version is available or local one can be used
		if(meta.updated > this.meta.updated) {
			// The metadata is replaced only when the new `updated` value is greater; otherwise the
			// old metadata stays and the local zip is loaded again.
			this.meta = meta;
			DownloadRemote ();
		} else {
			DownloadLocal();
		}
	}

	// Remote Content
	public void DownloadRemote() {
		remoteDownloading = true;
		string url = "http://models.example/get/zip?id=" + fileName;

        GMALogger.Log("[GMAUnityModelContent.DownloadRemote] Downloading " + url);

		DownloadProgress = GMADownloader.Instance().Download(url, DownloadFinished, DownloadError);
	}
	public void DownloadLocal() {
		remoteDownloading = false;
		string path = Application.persistentDataPath + "/Files/" + fileName + fileExt;

		if(File.Exists(path)) {
			GMALogger.LogWarning("[GMAUnityModelContent.DownloadLocal] File exists");
			ModelDownloaded();
		} else {
			GMALogger.LogWarning("[GMAUnityModelContent.DownloadLocal] File not exists");
			DownloadRemote();
		}
	}
	override public void DownloadFinished(object result) {
		DownloadProgress = null;
		// Results that are not a WWW end here without ModelDownloaded, so `ready` stays false.
		var www = result as WWW;
		if(www == null) {
			return;
		}
		
		base.DownloadFinished(www);
		ModelDownloaded();
	}
	override public void DownloadError(object result) {
		DownloadProgress = null;
		var www = result as WWW;
		if(www == null) {
			return;
		}
		
		base.DownloadError(www);
	}

	// Catch File downloaded either local or remote
	public void ModelDownloaded() {
		GMALogger.LogWarning("[GMAUnityModelContent.ModelDownloaded] Preload model");

        contentPath = Application.persistentDataPath + "/Files/" + fileName + fileExt;

		// Content that is not current stores only its path; it is extracted later, after Refresh
		// sets `current`.
		if(current) {
			UnzipFile(contentPath);
		}
	}
	override public void Show() {
		if(model != null)
			model.SetActive(true);
		if(meta.phone != string.Empty) {
			UIManager.Instance().ShowButtonPhone(id, "tel:" + meta.phone);
		}
		if(meta.url != string.Empty) {
			UIManager.Instance().ShowButtonWWW(id, meta.url );
		}
        if (meta.share)
        {
            UIManager.Instance().ShowButtonShare();
        }
		
		GMALogger.Log("[GMAUnityModelContent.Show]");
	}
	override public void Hide() {
		if(model != null)
			model.SetActive(false);
		
		GMALogger.Log("[GMAUnityModelContent.Hide]");
	}

	public void LoadModel() {
		GameObject loaderObject = new GameObject("ABLoader");
		GMAABLoader loader = loaderObject.AddComponent<GMAABLoader>();
		// The loader reads from the same Files/<id>/ folder that UnzipFile extracts into.
		loader.assetBundlesPath = "file://" + Application.persistentDataPath + "/Files/" + id + "/";
		loader.assetBundleName = AssetBundles.Utility.GetPlatformName().ToLower()+"bundle";
        loader.assetName = "ModelPrefab";
		loader.onFinish = ModelLoaded;
	}
	public void ModelLoaded(GMAABLoader loader) {
		// The previous instance is destroyed before it is replaced, so a reload does not leave two
		// copies in the scene.
		GameObject.Destroy(model);
		model = loader.go;
		GameObject.Destroy(loader.gameObject);

		// `ready` is set only when the loader produced an object; when it did not, the content
		// stays not ready.
		if (model != null) {
			model.SetActive(false);
			ready = true;
			remoteDownloading = false;
		}
	}

	private void UnzipFile(string filePath) {
		// The folder is named by id rather than by the zip's file name, and an existing folder is
		// kept, so earlier files stay next to the new ones.
		string dest = filePath.Substring(0, filePath.LastIndexOf('/') + 1) + id;
		GMALogger.Log (("[GMAUnityModelContent.UnzipFile] Unziping " + filePath + " (" + dest + ")"));
        
        if (Directory.Exists(dest))
            GMALogger.Log("[GMAUnityModelContent.UnzipFile] Directory exist " + dest);
        else
        {
            GMALogger.Log("[GMAUnityModelContent.UnzipFile] Directory doesn't exist " + dest);
            Directory.CreateDirectory(dest);
        }

        // Create AndroidModels and iOSModels folders
        string dirAndroid = dest + "/AndroidModels";
        if (Directory.Exists(dirAndroid))
            GMALogger.Log("[GMAUnityModelContent.UnzipFile] Directory exist " + dirAndroid);
        else
        {
            GMALogger.Log("[GMAUnityModelContent.UnzipFile] Directory doesn't exist " + dirAndroid);
            Directory.CreateDirectory(dirAndroid);
        }
        string dirIOS = dest + "/iOSModels";
        if (Directory.Exists(dirIOS))
            GMALogger.Log("[GMAUnityModelContent.UnzipFile] Directory exist " + dirIOS);
        else
        {
            GMALogger.Log("[GMAUnityModelContent.UnzipFile] Directory doesn't exist " + dirIOS);
            Directory.CreateDirectory(dirIOS);
        }

		// Unzip file
		zipit.UnZip (filePath, dest);	

                #region extract UA AA
                // Extract files and move them to suitable folder
                string[] dirFiles = Directory.GetFiles(dest);

                foreach (string path in dirFiles)
                    Debug.LogWarning(path);

                Debug.Log(String.Empty);
                Debug.Log(String.Empty);

                foreach (string path in dirFiles)
                {
                    string tempPath = path.Replace("\\", "/");
                    Debug.LogWarning(tempPath);
                    // The match is on the whole lowercased path, and "ios" is checked first, so a
                    // path that contains both words goes to iOSModels.
                    if (tempPath.ToLower().Contains("ios"))
                    {
                        string newPath = tempPath.Insert(tempPath.LastIndexOf("/") + 1, "iOSModels/");
                        // File.Replace needs the destination to exist, so an empty file is created
                        // first; Replace then moves the source's content onto it and deletes the
                        // source.
                        File.Create(newPath).Close();
                        File.Replace(tempPath, newPath, null, true);
                    }
                    else if (tempPath.ToLower().Contains("android"))
                    {
                        string newPath = tempPath.Insert(tempPath.LastIndexOf("/") + 1, "AndroidModels/");
                        File.Create(newPath).Close();
                        File.Replace(tempPath, newPath, null, true);
                    }
                }
                #endregion

		GMALogger.Log ("[GMAUnityModelContent.UnzipFile] File unziped");

		FileUnzipped ();
	}

	public void FileUnzipped() {
		GMALogger.Log("[GMAUnityModelContent.FileUnzipped]");

		LoadModel ();
	}


	override public void Destroy() {
        base.Destroy();
		// Destroys the loaded instance after the base cleanup; the loader object was already
		// removed in ModelLoaded.
		GameObject.Destroy(model);
	}
}
