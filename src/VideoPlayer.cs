using UnityEngine;

/// <summary>
/// The video screen, a child of the scene manager's contentHolder, driving the MediaPlayerCtrl on
/// the same object. The screen is hidden until a video plays.
/// </summary>
public class VideoPlayer : MonoBehaviour
{
	public delegate void ReadyHandler (string path);

	// Called with the loaded path when a Load is ready.
	public ReadyHandler onReadyHandlers;

	private MediaPlayerCtrl player;
	private string path;

	// Implement singleton pattern
	private static VideoPlayer instance;
	public static VideoPlayer Instance ()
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
			return;
		}

		player = GetComponent<MediaPlayerCtrl> ();
		player.OnReady = Ready;
		gameObject.SetActive (false);
	}

	public void Load (string path)
	{
		GMALogger.Log ("[VideoPlayer.Load] " + path);
		this.path = path;
		player.Load (path);
	}

	private void Ready ()
	{
		if (onReadyHandlers != null)
		{
			onReadyHandlers (path);
		}
	}

	public MediaPlayerCtrl.MEDIAPLAYER_STATE GetState ()
	{
		return player.GetCurrentState ();
	}

	public void Play (int positionMs, bool hide)
	{
		player.SeekTo (positionMs);
		player.Play ();
		if (!hide)
		{
			gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Returns the position the video paused at, in milliseconds.
	/// </summary>
	public int Pause (bool hide)
	{
		player.Pause ();
		if (hide)
		{
			gameObject.SetActive (false);
		}
		return player.GetSeekPosition ();
	}

	public int GetSeekPosition ()
	{
		return player.GetSeekPosition ();
	}

	public void Resume ()
	{
		player.Play ();
	}

	public int GetVideoWidth ()
	{
		return player.GetVideoWidth ();
	}

	public int GetVideoHeight ()
	{
		return player.GetVideoHeight ();
	}

	public void SetVideoScale (Vector3 scale)
	{
		transform.localScale = scale;
	}

	/// <summary>
	/// The marker's scale factor: the x scale of the screen's parent.
	/// </summary>
	public float GetGOScale ()
	{
		return transform.parent.localScale.x;
	}
}
