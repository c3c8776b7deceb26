/*
 * Static logging calls that write to Unity's console and, when a GMALogger with a console Text
 * exists, append each message to that text. Warnings are prefixed "!!!!!" and errors "?????". The
 * disable flag silences both outputs. Without an instance, messages still reach Debug. Awake keeps
 * the first instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class GMALogger : MonoBehaviour
{
	public Text console;
	public bool disable;

	private static GMALogger instance;

	private void Awake ()
	{
		if (instance != null)
		{
			// Every later duplicate's whole GameObject is destroyed at once, so the first logger
			// stays the only one.
			DestroyImmediate (this.gameObject);
			return;
		}
		
		instance = this;
	}

	public static void Log (string s)
	{
		// Disabling also suppresses the Debug output, not only the on-screen text.
		if (instance != null && instance.disable)
			return;

		Debug.Log (s);

		if (instance == null)
			return;
		
		if (instance.console == null) 
		{
			return;
		}

		instance.console.text += s + "\n";	
	}

	public static void LogWarning (string s)
	{
		if (instance != null && instance.disable)
			return;
		
		Debug.LogWarning (s);
		
		if (instance == null)
			return;
		
		if (instance.console == null) 
		{
			return;
		}
		
		instance.console.text += "!!!!!" + s + "\n";
	}

	public static void LogError (string s)
	{
		if (instance != null && instance.disable)
			return;
		
		Debug.LogError (s);
		
		if (instance == null)
			return;
		
		if (instance.console == null) 
		{
			return;
		}
		
		instance.console.text += "?????" + s + "\n";		
	}

	public static void Clear ()
	{
		if (instance == null)
			return;

		if (instance.console == null)
			return;

		// Only the on-screen text is cleared. Unity's console is untouched.
		instance.console.text = string.Empty;
	}
}
