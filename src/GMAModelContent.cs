/*
 * Gets a zipped OBJ model for one content item, extracts it and builds hidden scene objects from
 * it, which Show and Hide then toggle. The constructor and Refresh choose between a new download
 * and the local zip at persistentDataPath/Files/<id>.zip. A local zip that is missing falls back
 * to the download. A finished download or a found local zip ends in ModelDownloaded, which goes on
 * to UnzipFile, FileUnzipped and LoadObjFile only when `current` is set. The metadata supplies the
 * transform and the phone, link and share buttons.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;




public class GMAModelContent : GMAContent {

	/// <summary>
	/// Full path of the first .obj file found by UnzipFile, which FileUnzipped passes to
	/// LoadObjFile; it is left unchanged when no .obj is found.
	/// </summary>
	private string modelName;
	/// <summary>
	/// Starts as an empty array so the length checks in Show, Hide and Destroy pass before anything
	/// is loaded; once loaded, element 0 is the root that holds the other objects.
	/// </summary>
	GameObject[] model = new GameObject[]{};

	public GMAModelContent(GMAMetaData meta,bool curr = false) {
		// Returning early leaves every field at its default, including meta, which later calls
		// read.
		if(meta == null) return;

		GMALogger.Log("[GMAModelContent.Constructor] " + meta.id);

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
		GMALogger.Log("[GMAModelContent.Refresh] " + id);
		if(meta == null) return;
		ready = false;
		// Forcing `current` makes ModelDownloaded unzip and load, which the constructor does only
		// when it is passed curr = true.
		current = true;
		//Check wether new model version is available or local one can be used
		if(meta.updated > this.meta.updated) {
			// New metadata replaces the old one only when its `updated` value is greater, so the
			// later transform comes from it; otherwise the old metadata stays and the local zip is
			// reused.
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
		GMALogger.Log("[GMAModelContent.DownloadRemote] Downloading " + url);

		DownloadProgress = GMADownloader.Instance().Download(url, DownloadFinished, DownloadError); 
	}
	public void DownloadLocal() {
		remoteDownloading = false;
		string path = Application.persistentDataPath + "/Files/" + fileName + fileExt;

		// A missing local zip falls back to a remote download, so a cleared cache still ends in
		// ModelDownloaded.
		if(File.Exists(path)) {
			GMALogger.LogWarning("[GMAModelContent.DownloadLocal] File exists");
			ModelDownloaded();
		} else {
			GMALogger.LogWarning("[GMAModelContent.DownloadLocal] File not exists");
			DownloadRemote();
		}
	}
	override public void DownloadFinished(object result) {
		DownloadProgress = null;
		var www = result as WWW;
		// Results that are not a WWW are dropped without calling ModelDownloaded, so `ready` stays
		// false.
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
		GMALogger.LogWarning("[GMAModelContent.DownloadLocal] Preload model");

        contentPath = Application.persistentDataPath + "/Files/" + fileName + fileExt;

		// Content that is not current only records its path; nothing is extracted or built until
		// Refresh sets `current`.
		if(current) {
			UnzipFile(contentPath);
		}
	}
	override public void Show() {
		if(model != null && model.Length>0)
			model[0].SetActive(true);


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
		
		GMALogger.Log("[GMAModelContent.Show]");
	}
	override public void Hide() {
		if(model != null && model.Length>0)
			model[0].SetActive(false);
		
		GMALogger.Log("[GMAModelContent.Hide]");
	}

	public void LoadObjFile(string name) {
		GMALogger.Log ("[GMAModelContent.LoadObjFile] Start loading obj " + name);

        Vector3 scale = meta.scale;
        Vector3 position = meta.position;
        Vector3 rotation = meta.rotation;

		if(model!=null) {
			GMALogger.Log("[GMAModelContent.LoadObjFile] Destroy model");
			// Destroying the earlier objects first keeps a reload from leaving the previous model
			// in the scene.
			for(int i=0; i<model.Length;i++)
				GameObject.Destroy(model[i]);
		}
        model = ObjReader.use.ConvertFile(name, true, GMAContentManager.Instance().standardMaterial, GMAContentManager.Instance().transparentMaterial);
		
		if(model != null && model.Length > 0) {
			GameObject m = model[0];
			for(int i=1; i<model.Length; i++) {
				// Every object after the first is parented to the first, so the activation and
				// destruction done on model[0] reach them all.
				model[i].transform.SetParent(m.transform);
			}
			m.transform.SetParent(GMASceneManager.Instance().contentHolder.transform);
			m.transform.localPosition = position;
			m.transform.localScale = scale;
            // Metadata angles are treated as radians and turned into degrees, with y and z
            // negated; for example rotation (π/2, π/2, 0) becomes Euler (90, -90, 0).
            m.transform.localRotation = Quaternion.Euler(180.0f * rotation.x / Mathf.PI, -180.0f * rotation.y / Mathf.PI, -180.0f * rotation.z / Mathf.PI);
			// The model is built hidden; only Show activates it.
			m.SetActive(false);
		}
		ready = true;
	}

	private void UnzipFile(string filePath) {
		
		// For ".../Files/abc.zip", the text between the last '/' and the last '.' gives "abc", dir
		// is ".../Files/", and dest is ".../Files/abc".
		string filename = filePath.Substring(filePath.LastIndexOf('/') + 1, filePath.LastIndexOf('.') - filePath.LastIndexOf('/') - 1); 
		string dir = filePath.Substring(0, filePath.LastIndexOf('/') + 1);
		 
		string dest = dir + filename;
		GMALogger.Log (("[GMAModelContent.UnzipFile] Unziping " + filePath + " (" + dest + ")"));

		// Create directory
		if(Directory.Exists(dest)) {
			GMALogger.Log("[GMAModelContent.UnzipFile] Directory exist " + dest);
			// The previous extraction is deleted so that files from an older zip cannot be found
			// as the .obj below.
			Directory.Delete(dest, true);
		} else {
			GMALogger.Log("[GMAModelContent.UnzipFile] Directory doesn't exist " + dest);
		}
		
		Directory.CreateDirectory(dest);
		
		
		// Unzip file
		zipit.UnZip(filePath, dest);
		GMALogger.Log ("[GMAModelContent.UnzipFile] File unziped");

		// Find .obj in directory
		List<string> exts = new List<string>() { ".obj" };
        // Only top-level files are searched, and the extension is lowercased first so ".OBJ" also
        // matches; the first match is taken.
        var dirFiles = Directory
								.GetFiles(dest)
								.Where(s => exts.Any(e => Path.GetExtension(s).ToLower().Equals(e)))
								.ToArray();
		// Update file name
		if(dirFiles.Length>0) modelName = dirFiles[0];

		GMALogger.Log("[GMAModelContent.UnzipFile] Number of unziped files: " + dirFiles.Length);

        // `ready` is set before the model is built, and LoadObjFile sets it again.
        ready = true;
		remoteDownloading = false;
        GMALogger.Log("[GMAModelContent.UnzipLoadedFile] end");
        FileUnzipped();

	}

	public void FileUnzipped() {
		GMALogger.Log("[GMAModelContent.FileUnzipped] " + modelName);
		LoadObjFile(modelName);
	}


	override public void Destroy() {
		base.Destroy();
		if(model != null && model.Length>0)
			GameObject.Destroy(model[0]);
	}
}
