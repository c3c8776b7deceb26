// Stand-in for the MediaPlayerCtrl video-texture plug-in: no decoding or drawing. It fetches the
// video, reads its size from the MP4 track header and keeps the playback clock.
using System;
using System.Collections;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

	public Action OnReady;

	private MEDIAPLAYER_STATE state;
	private WWW loading;
	private bool playWhenReady;
	private float position;
	private int width, height;

	void Update ()
	{
		if (state == MEDIAPLAYER_STATE.PLAYING)
			position += Time.deltaTime * 1000f;
	}

	// A file:// or http URL; a later Load replaces one still loading.
	public void Load (string url)
	{
		state = MEDIAPLAYER_STATE.NOT_READY;
		playWhenReady = false;
		position = 0;
		loading = new WWW (url);
		StartCoroutine (Fetch (loading));
	}

	private IEnumerator Fetch (WWW www)
	{
		yield return www;
		if (www != loading)
			yield break;
		if (www.error == null && ReadSize (www.bytes, 0, www.bytes.Length))
		{
			state = playWhenReady ? MEDIAPLAYER_STATE.PLAYING : MEDIAPLAYER_STATE.READY;
			if (OnReady != null)
				OnReady ();
		}
		else
		{
			Debug.LogError ("[MediaPlayerCtrl] Can't play " + www.url + " " + www.error);
			state = MEDIAPLAYER_STATE.ERROR;
		}
	}

	// Walks the MP4 boxes (moov, trak) to the first track header (tkhd) with a non-zero width;
	// width and height are its last eight bytes, 16.16 fixed point.
	private bool ReadSize (byte[] data, long start, long end)
	{
		for (long i = start; i + 8 <= end;)
		{
			long size = ReadUInt32 (data, i);
			string type = System.Text.Encoding.ASCII.GetString (data, (int)i + 4, 4);
			if (size == 1 && i + 16 <= end)
				size = (ReadUInt32 (data, i + 8) << 32) | ReadUInt32 (data, i + 12);
			else if (size == 0)
				size = end - i;
			if (size < 8 || i + size > end)
				return false;
			if ((type == "moov" || type == "trak") && ReadSize (data, i + 8, i + size))
				return true;
			if (type == "tkhd" && size >= 16 && ReadUInt32 (data, i + size - 8) != 0)
			{
				width = (int)(ReadUInt32 (data, i + size - 8) >> 16);
				height = (int)(ReadUInt32 (data, i + size - 4) >> 16);
				return true;
			}
			i += size;
		}
		return false;
	}

	private static long ReadUInt32 (byte[] data, long i)
	{
		return (long)data[i] << 24 | (long)data[i + 1] << 16 | (long)data[i + 2] << 8 | data[i + 3];
	}

	// A video still loading plays once it is ready.
	public void Play ()
	{
		playWhenReady = state == MEDIAPLAYER_STATE.NOT_READY;
		if (!playWhenReady && state != MEDIAPLAYER_STATE.ERROR)
			state = MEDIAPLAYER_STATE.PLAYING;
	}

	public void Pause ()
	{
		playWhenReady = false;
		if (state == MEDIAPLAYER_STATE.PLAYING)
			state = MEDIAPLAYER_STATE.PAUSED;
	}

	public void SeekTo (int positionMs)
	{
		position = positionMs;
	}

	public MEDIAPLAYER_STATE GetCurrentState () { return state; }
	public int GetSeekPosition () { return (int)position; }
	public int GetVideoWidth () { return width; }
	public int GetVideoHeight () { return height; }
}
