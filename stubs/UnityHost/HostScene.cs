// Stands in for the Unity player and the scene: builds the scene's objects in code, with the values
// the scene's inspector sets, and turns typed commands into what the phone's camera, touch screen,
// sensors and buttons do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuforia;

public static class HostScene
{
	public const float FrameTime = 1f / 60f;

	private static ContentServer server;
	private static Dictionary<int, PointerEventData> fingers = new Dictionary<int, PointerEventData> ();

	// content: the folder the content server stand-in serves; null: no server answers.
	public static void Load (string dataPath, string appId, string content)
	{
		Player.Unload ();
		fingers.Clear ();
		if (server != null)
			server.Stop ();
		server = new ContentServer (content);
		HttpClient.DefaultProxy = new WebProxy ("localhost", server.Port);
		Application.persistentDataPath = dataPath;

		new GameObject ("ARCamera").AddComponent<VuforiaBehaviour> ();
		Camera fullScreenCamera = new GameObject ("FullScreenCamera").AddComponent<Camera> ();
		fullScreenCamera.enabled = false;

		GameObject canvas = new GameObject ("Canvas");
		UIManager ui = canvas.AddComponent<UIManager> ();
		Text info = Child (canvas, "Info").AddComponent<Text> ();
		GameObject console = Child (canvas, "Console");
		console.AddComponent<GMALogger> ().console = console.AddComponent<Text> ();
		AddButton (canvas, "Clear", console.AddComponent<ClearLog> ().Clear);
		GoToURL site = Child (canvas, "Site").AddComponent<GoToURL> ();
		site.url = "http://www.example.com/";
		site.id = "site";
		site.gameObject.AddComponent<Button> ().onClick.AddListener (site.Go);
		ui.uiPortraitUp = AddPanel (canvas, "PortraitUp", ui);
		ui.uiPortraitDown = AddPanel (canvas, "PortraitDown", ui);
		ui.uiLandscapeLeft = AddPanel (canvas, "LandscapeLeft", ui);
		ui.uiLandscapeRight = AddPanel (canvas, "LandscapeRight", ui);

		GameObject holder = new GameObject ("ContentHolder");
		GameObject screen = Child (holder, "VideoScreen");
		screen.AddComponent<MediaPlayerCtrl> ();
		screen.AddComponent<VideoPlayer> ();

		GameObject managers = new GameObject ("Managers");
		managers.AddComponent<GMADownloader> ();
		GMAContentManager contentManager = managers.AddComponent<GMAContentManager> ();
		contentManager.standardMaterial = new Material ();
		contentManager.transparentMaterial = new Material ();
		GMADatasetManager datasetManager = managers.AddComponent<GMADatasetManager> ();
		datasetManager.appId = appId;
		datasetManager.lblInfo = info;
		GMASceneManager sceneManager = managers.AddComponent<GMASceneManager> ();
		sceneManager.contentHolder = holder;
		sceneManager.fullScreenCamera = fullScreenCamera;
		// On the Canvas, whose pointer events it takes: on the listener's own object, its
		// SendMessage("SingleTap") would call its own SingleTap again.
		canvas.AddComponent<GMATouchController> ().listener = managers;
	}

	private static UIPanel AddPanel (GameObject canvas, string name, UIManager ui)
	{
		UIPanel panel = Child (canvas, name).AddComponent<UIPanel> ();
		panel.btnCall = AddButton (panel.gameObject, "Call", ui.Call);
		panel.btnGo = AddButton (panel.gameObject, "Go", ui.GoToUrl);
		panel.share = AddButton (panel.gameObject, "Share", null);
		AddButton (panel.gameObject, "HelpButton", ui.ShowHelp);
		panel.help = Child (panel.gameObject, "Help");
		AddButton (panel.help, "CloseHelp", ui.HideHelp);
		return panel;
	}

	private static Button AddButton (GameObject parent, string name, Action onClick)
	{
		Button button = Child (parent, name).AddComponent<Button> ();
		if (onClick != null)
			button.onClick.AddListener (onClick);
		return button;
	}

	private static GameObject Child (GameObject parent, string name)
	{
		GameObject child = new GameObject (name);
		child.transform.SetParent (parent.transform);
		return child;
	}

	// The active object of that name, else any.
	public static GameObject Find (string name)
	{
		return Player.Objects.Where (o => o.name == name).OrderBy (o => !o.activeInHierarchy).FirstOrDefault ();
	}

	// One frame; a finger's move and the back key last one frame.
	public static void Frame ()
	{
		Player.RunFrame (FrameTime);
		foreach (PointerEventData finger in fingers.Values)
			finger.delta = Vector2.zero;
		Input.heldKeys.Clear ();
	}

	// One typed command (wait and quit are the frame loop's).
	public static void Command (string line)
	{
		string[] w = line.Split (new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (w.Length == 0 ? "" : w[0])
			{
			case "see":
				Target (w[1]).ChangeStatus (TrackableBehaviour.Status.TRACKED);
				break;
			case "lose":
				Target (w[1]).ChangeStatus (TrackableBehaviour.Status.NOT_FOUND);
				break;
			case "down":
				fingers[int.Parse (w[1])] = new PointerEventData { position = new Vector2 (Number (w[2]), Number (w[3])) };
				Touch ().OnPointerDown (fingers[int.Parse (w[1])]);
				break;
			case "move":
				PointerEventData finger = fingers[int.Parse (w[1])];
				Vector2 to = new Vector2 (Number (w[2]), Number (w[3]));
				finger.delta = to - finger.position;
				finger.position = to;
				Touch ().OnDrag (finger);
				break;
			case "up":
				Touch ().OnPointerUp (fingers[int.Parse (w[1])]);
				fingers.Remove (int.Parse (w[1]));
				break;
			case "orient":
				Input.deviceOrientation = (DeviceOrientation)Enum.Parse (typeof (DeviceOrientation), w[1]);
				Input.acceleration = w.Length > 3 ? new Vector3 (Number (w[2]), Number (w[3]), 0) : new Vector3 ();
				break;
			case "click":
				GameObject button = Player.Objects.FirstOrDefault (o => o.name == w[1] && o.activeInHierarchy && o.GetComponent<Button> () != null);
				if (button == null)
					Console.WriteLine ("no active button " + w[1]);
				else
					button.GetComponent<Button> ().onClick.Invoke ();
				break;
			case "back":
				Input.heldKeys.Add (KeyCode.Escape);
				break;
			case "screen":
				Console.Write (Screen ());
				break;
			case "":
				break;
			default:
				Console.WriteLine ("unknown command: " + line);
				break;
			}
		}
		catch (Exception e)
		{
			Console.WriteLine ("command failed: " + line + ": " + e.Message);
		}
	}

	public static float Number (string s)
	{
		return float.Parse (s, CultureInfo.InvariantCulture);
	}

	private static TrackableBehaviour Target (string name)
	{
		TrackableBehaviour target = Player.Objects.Select (o => o.GetComponent<TrackableBehaviour> ()).FirstOrDefault (t => t != null && t.TrackableName == name);
		if (target == null)
			throw new ArgumentException ("no target " + name);
		return target;
	}

	private static GMATouchController Touch ()
	{
		return Find ("Canvas").GetComponent<GMATouchController> ();
	}

	// The active objects as an indented tree.
	public static string Screen ()
	{
		StringBuilder text = new StringBuilder ();
		foreach (GameObject root in Player.Objects.Where (o => o.transform.parent == null))
			Print (text, root.transform, 0);
		return text.ToString ();
	}

	private static void Print (StringBuilder text, Transform t, int depth)
	{
		GameObject o = t.gameObject;
		if (!o.activeSelf)
			return;
		text.Append (new string (' ', depth * 2)).Append (o.name);
		Text label = o.GetComponent<Text> ();
		if (label != null)
		{
			// The last lines, as a text box shows its end.
			string[] lines = label.text.TrimEnd ('\n').Split ('\n');
			text.Append (" \"" + string.Join (" | ", lines.Skip (lines.Length - 3)) + "\"");
		}
		MediaPlayerCtrl player = o.GetComponent<MediaPlayerCtrl> ();
		if (player != null)
			text.Append (" " + player.GetCurrentState () + " at " + player.GetSeekPosition () + " ms");
		if (t.parent != null && t.parent.gameObject.name == "ContentHolder")
			text.Append (" position " + t.localPosition + " scale " + t.localScale + " rotation " + t.localRotation);
		Camera camera = o.GetComponent<Camera> ();
		if (camera != null)
			text.Append (camera.enabled ? " enabled" : " disabled");
		text.AppendLine ();
		foreach (Transform child in t)
			Print (text, child, depth + 1);
	}
}
