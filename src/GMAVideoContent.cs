/*
 * Wraps one video item from metadata: the constructor or Refresh picks a local file under
 * persistentDataPath/Files or a remote download, and when the item is current it loads the video
 * into the shared VideoPlayer singleton. VideoReady is registered as the player's ready handler
 * before every Load; it sizes the video to the marker and sets ready. Show, Hide and the tap
 * handlers drive playback through videoLastPosition, and fullScreen with shouldSwitchOff delays a
 * Hide until the double tap that leaves full screen.
 */
using UnityEngine;
using System.IO;


public class GMAVideoContent : GMAContent 
{
	/// <summary>
	/// Playback position kept between pauses, reloads and later Show calls.
	/// </summary>
	int videoLastPosition;
	/// <summary>
	/// Set by DownloadFinished so the next VideoReady only restores playback and skips rescaling.
	/// </summary>
	bool reload;
	bool paused;
	bool showing;
	bool fullScreen;
	/// <summary>
	/// Set when Hide arrives in full screen; HandleDoubleTap runs SwitchOff when full screen ends.
	/// </summary>
	bool shouldSwitchOff;

// ********************************************************** CONTENT LOADING AND UNLOADING ******************************************************
	public GMAVideoContent (GMAMetaData meta, bool curr = false)
	{
		// A null meta leaves every field at its default and starts no load.
		if (meta == null)
		{
			return;
		}

		GMALogger.LogError("[GMAVideoContent.Constructor] " + meta.id + " " + curr + " " + meta.redownload);

		this.meta = meta;
		this.ready = false;
		this.type = ContentType.video;
		this.id = meta.id;
		this.fileName = this.id;
		// An empty meta.fileName falls back to the id, so "abc" with no file name loads abc.mp4.
		if (meta.fileName != string.Empty)
		{
			this.fileName = meta.fileName;
		}
		this.fileExt = ".mp4";
		this.current = curr;

		if (meta.redownload)
		{
			DownloadRemote();
		}
		else
		{
			DownloadLocal();
		}
	}

	public override void Refresh (GMAMetaData meta)
	{
		GMALogger.LogError("[GMAVideoContent.Refresh] " + this.id);
		
		if (meta == null)
		{
			return;
		}

		this.ready = false;
		this.current = true;

		// Meta is replaced only by a strictly newer updated value; equal or older metadata reuses
		// the local file.
		if (meta.updated > this.meta.updated)
		{
			this.meta = meta;
			DownloadRemote();
		}
		else
		{
			DownloadLocal();
		}
	}

	// Downloading, Downloaded, DownloadError
	public void DownloadRemote()
	{
		this.remoteDownloading = true;

		string url = "http://content.example/videos/recos/" + fileName + fileExt;
		// For current content the remote URL is loaded straight into the player, so it plays while
		// the file download runs.
		contentPath = url;

		GMALogger.LogError("[GMAVideoContent.DownloadRemote] Downloading " + url);

		if (this.current)
		{
			GMALogger.LogError("[GMAVideoContent.DownloadRemote] Preload video");
			// Assigning replaces any handler another content set, so only this item sees the next
			// ready event.
			VideoPlayer.Instance().onReadyHandlers = VideoReady;
			VideoPlayer.Instance().Load(contentPath);
		}

		this.DownloadProgress = GMADownloader.Instance().Download(url, DownloadFinished, DownloadError);
	}
	
	public void DownloadLocal()
	{
		this.remoteDownloading = false;

		string path = Application.persistentDataPath + "/Files/" + fileName + fileExt;
		if (File.Exists(path))
		{
			contentPath = "file://" + path;
		}
		else
		{
			GMALogger.LogError("[GMAVideoContent.DownloadLocal] File not exists");
			// A missing local file falls back to a remote download, which sets remoteDownloading
			// back to true.
			DownloadRemote();
			return;
		}

		if (this.current)
		{
			GMALogger.LogError("[GMAVideoContent.DownloadLocal] Load video");
			VideoPlayer.Instance().onReadyHandlers = VideoReady;
			VideoPlayer.Instance().Load(contentPath);
		}
	}

	public override void DownloadFinished (object result)
	{
		// The progress handle is cleared even for results that are not WWW and are then ignored.
		this.DownloadProgress = null;

		if (!(result is WWW))
		{
			return;
		}

		base.DownloadFinished(result);

		if (this.current)
		{
			GMALogger.Log("[GMAVideoContent.DownloadFinished] Reload from local " + VideoPlayer.Instance().GetState());
			// Once downloaded, current content switches from the remote URL to the local file.
			contentPath = "file://" + Application.persistentDataPath + "/Files/" + fileName + fileExt; 
			reload = false;
			paused = false;

			if (VideoPlayer.Instance().GetState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
			{
				// A playing video is paused to save its position; VideoReady then resumes from
				// there because reload is true.
				this.videoLastPosition = VideoPlayer.Instance().Pause(false);
				Debug.Log("State = PLAYING " + videoLastPosition);
				reload = true;
				paused = false;
				VideoPlayer.Instance().onReadyHandlers = VideoReady;
				VideoPlayer.Instance().Load(contentPath);
			}
			else if (VideoPlayer.Instance().GetState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED)
			{
				this.videoLastPosition = VideoPlayer.Instance().GetSeekPosition();
				Debug.Log("State = PAUSED " + videoLastPosition);
				reload = true;
				// A paused video stays paused after the reload; only the position is kept.
				paused = true;
				VideoPlayer.Instance().onReadyHandlers = VideoReady;
				VideoPlayer.Instance().Load(contentPath);
			}
			else
			{
				Debug.Log("State = ANOTHER " + videoLastPosition);
				VideoPlayer.Instance().onReadyHandlers = VideoReady;
				VideoPlayer.Instance().Load(contentPath);
			}

		}
	}
	
	public override void DownloadError (object result)
	{
		this.DownloadProgress = null;

		if (!(result is WWW))
		{
			return;
		}

		base.DownloadError(result);
	}

	// Videoreader callbacks
	public void VideoReady (string path)
	{
		// A reload only restores playback and returns before the path check, so the scale set
		// earlier is kept.
		if (reload)
		{
			GMALogger.Log("[GMAVideoContent.VideoReady] reload=true paused=" + paused + " videoLastPosition=" + videoLastPosition);
			reload = false;
			if (!paused)
			{
				VideoPlayer.Instance().Play(this.videoLastPosition, false);
			}
			return;
		}

		GMALogger.LogError("[GMAVideoContent.VideoReady] " + path + " " + contentPath);
		float GOScale = VideoPlayer.Instance ().GetGOScale ();
		
		// Ready events for a path this item no longer uses are ignored.
		if (path != this.contentPath)
		{
			return;
		}

		// Fit to marker with scale factor
		int videoWidth = VideoPlayer.Instance().GetVideoWidth();
		int videoHeight = VideoPlayer.Instance().GetVideoHeight();
		
		// Aspect is height over width, so 1920x1080 gives 0.5625.
		float videoAspect = (float)videoHeight / videoWidth;
		// A meta.aspect of 0 means use the video's own aspect.
		float targetAspect = meta.aspect == 0f ? videoAspect : this.meta.aspect;

		float scale = 1f;
		scale *= GOScale;

		// Example with GOScale 1 and 1920x1080: with meta.aspect 0, the target is 0.5625, below 1,
		// giving (0.1, 0.1, 0.05625); with meta.aspect 1.5 the else branch gives (0.0667, 0.1,
		// 0.0375).
		if (targetAspect < 1f)
		{
			VideoPlayer.Instance().SetVideoScale(new Vector3(scale * 0.1f, 
			                                                 scale * 0.1f, 
			                                                 scale * 0.1f * videoAspect));
		}
		else
		{
			VideoPlayer.Instance().SetVideoScale(new Vector3(scale * 0.1f / targetAspect,
			                                                 scale * 0.1f, 
			                                                 scale * 0.1f * videoAspect / targetAspect));
		}

		ready = true;
	}
		
	// Content callbacks
	public override void Show ()
	{
		GMALogger.LogError("[GMAVideoContent.Show]");

		VideoPlayer.Instance().Play (this.videoLastPosition, false);

		if (meta.phone != string.Empty)
		{
			UIManager.Instance().ShowButtonPhone(id, "tel:" + meta.phone);
		}
		
		if (meta.url != string.Empty)
		{
			UIManager.Instance().ShowButtonWWW(id, meta.url);
		}
		
		if (meta.share)
		{
			UIManager.Instance().ShowButtonShare();
		}

		showing=true;
	}
	
	public override void Hide ()
	{
		GMALogger.LogError("[GMAVideoContent.Hide] current=" + current + " ready=" + ready);

		// In full screen, switching off is delayed until the double tap that leaves full screen.
		if (fullScreen)
		{
			shouldSwitchOff = true;
		}
		else
		{
			SwitchOff();
		}
	}

	private void SwitchOff()
	{
		if (current && VideoPlayer.Instance().GetState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
		{
			// Pause(true) returns the position, so the next Show resumes from it.
			this.videoLastPosition = VideoPlayer.Instance().Pause(true);
		}

		if (current)
		{
			GMASceneManager.Instance().UnblockNewContent();
		}
		showing=false;
	}
	
	// Gestures callbacks
	public override void HandleDoubleTap ()
	{
		// Double taps are ignored until VideoReady has sized the video.
		if (!ready)
		{
			return;
		}

		fullScreen = !fullScreen;

		if (fullScreen)
		{
			// New content stays blocked while in full screen; leaving full screen, or SwitchOff on
			// current content, unblocks it.
			GMASceneManager.Instance().BlockNewContent();
			GMASceneManager.Instance().fullScreenCamera.enabled = true;
		}
		else
		{
			GMASceneManager.Instance().fullScreenCamera.enabled = false;
			GMASceneManager.Instance().UnblockNewContent();
			
			if (shouldSwitchOff)
			{
				shouldSwitchOff = false;
				SwitchOff();
			}
		}
	}
	
	public override void HandleSingleTap ()
	{
		// A single tap toggles between pausing, which saves the position, and resuming; other
		// player states are ignored.
		if (VideoPlayer.Instance().GetState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
		{
			this.videoLastPosition = VideoPlayer.Instance().Pause(false);
		}
		else if (VideoPlayer.Instance().GetState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED)
		{
			VideoPlayer.Instance().Resume();
		}
	}
}
