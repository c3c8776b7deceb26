using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One short test a job, through the host's scene.
public class JobTests : Scene
{
	[Fact]
	public void DatasetsAreDownloadedAndInstalledAtStart ()
	{
		Targets ();
		HostScene.Load (data, "demo", content);
		Frames (1);
		Assert.Equal ("Загрузка данных...", Find ("Info").GetComponent<Text> ().text);
		Assert.True (Shown ("Info"));

		Assert.True (Until (() => !Shown ("Info")));
		Frames (1);
		Assert.True (File.Exists (Files + "demo.xml") && File.Exists (Files + "Datasets/cards.xml") && File.Exists (Files + "Datasets/more.dat"));
		Assert.Null (Find ("New Game Object"));
		Run ("see clip", "see chair", "see robot", "see other");
		Assert.Equal (4, Regex.Matches (Log, @"TargetFound\] (clip|chair|robot|other) ").Count);

		// Vuforia started again: the known datasets are kept and the label hides again.
		Find ("Managers").GetComponent<GMADatasetManager> ().OnVuforiaStarted ();
		Assert.True (Shown ("Info"));
		Assert.True (Until (() => !Shown ("Info")));
	}

	[Fact]
	public void OfflineStartInstallsTheSavedDatasets ()
	{
		Targets ();
		Assert.True (Start ());
		File.Delete (Files + "Datasets/more.xml");

		Assert.True (Start (false));
		Assert.Contains ("[GMADatasetManager.ConfigDownloadError] http://content.example/apps/demo.xml failed:", Log);
		Run ("see clip", "see other");
		Assert.Equal (2, Regex.Matches (Log, @"TargetFound\] (clip|other) ").Count);
	}

	[Fact]
	public void ALargerUpdatedDownloadsTheDatasetAgain ()
	{
		Targets ();
		Assert.True (Start ());
		Serve ("content.example/vuforia-zips/more.zip", Dataset ("more", "other", "fresh"));
		Assert.True (Start ());
		Assert.Null (Find ("fresh"));

		Serve ("content.example/apps/demo.xml", Config (2, "cards", "more"));
		Assert.True (Start ());
		Assert.NotNull (Find ("fresh"));
	}

	[Fact]
	public void VideoIsStreamedSavedAndShownOnItsTarget ()
	{
		Targets ();
		Video ("clip", 1920, 1080, "<PHONE>+15550100</PHONE><URL>http://shop.example/</URL><SHARE>true</SHARE>");
		Assert.True (Start ());
		Assert.False (Shown ("VideoScreen"));
		Assert.True (Playing ("clip"));
		Assert.Contains ("[VideoPlayer.Load] http://content.example/videos/recos/clip-file.mp4", Log);
		Assert.True (File.Exists (Files + "clip.meta"));
		Assert.Equal ("(0.1, 0.1, 0.056)", Find ("VideoScreen").transform.localScale.ToString ());
		Frames (1);
		Assert.True (Shown ("VideoScreen") && Shown ("Call") && Shown ("Go") && Shown ("Share"));
	}

	[Fact]
	public void TapsPauseAndGoFullscreenAndALostTargetStopsTheVideo ()
	{
		Targets ();
		Video ("clip", 1920, 1080, "");
		Model ("other", "", "o box\n");
		Assert.True (Start ());
		Assert.True (Playing ("clip"));

		Tap ();
		Assert.Equal (MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, State ());
		Tap ();
		Assert.Equal (MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, State ());

		DoubleTap ();
		Assert.True (Find ("FullScreenCamera").GetComponent<Camera> ().enabled);
		Run ("see other");
		Frames (30);
		Assert.False (File.Exists (Files + "other.meta"));
		Run ("lose clip");
		Frames (1);
		Assert.Equal (MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, State ());

		DoubleTap ();
		Assert.False (Find ("FullScreenCamera").GetComponent<Camera> ().enabled);
		Assert.Equal (MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, State ());
		Assert.False (Shown ("VideoScreen"));

		// Found again, fullscreen on and off leaves it playing.
		Assert.True (Playing ("clip"));
		DoubleTap ();
		DoubleTap ();
		Assert.Equal (MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, State ());
	}

	[Fact]
	public void ObjModelIsPlacedOnItsTargetAndHiddenWhenLost ()
	{
		Targets ();
		Model ("chair", "<PHONE>1</PHONE><POSITION>0 0.1 0</POSITION><SCALE>2 2 2</SCALE><ROTATION>0 1.5708 0</ROTATION>", "o seat\nv 0 0 0\ng back\nv 0 1 0\n");
		Assert.True (Start ());
		Run ("see chair");
		Assert.True (Until (() => Shown ("seat")));
		Assert.True (File.Exists (Files + "chair/chair.obj"));

		Transform seat = Find ("seat").transform;
		Assert.Equal ("ContentHolder", seat.parent.gameObject.name);
		Assert.Equal ("seat", Find ("back").transform.parent.gameObject.name);
		Assert.Equal ("(0, 0.1, 0) (2, 2, 2) (0, -0.707, 0, 0.707)", seat.localPosition + " " + seat.localScale + " " + seat.localRotation);
		Frames (1);
		Assert.True (Shown ("Call"));

		Run ("lose chair");
		Frames (1);
		Assert.False (Shown ("seat") || Shown ("back") || Shown ("Call"));
	}

	[Fact]
	public void AssetBundleModelIsSortedLoadedAndShown ()
	{
		Targets ();
		Serve ("content.example/recos/robot.xml", "<RECO><TYPE>unitymodel</TYPE></RECO>");
		Serve ("models.example/get/zip?id=robot", Zip ("androidbundle", "ModelPrefab", "iosbundle", "ModelPrefab"));
		Assert.True (Start ());
		Run ("see robot");
		Assert.True (Until (() => Shown ("ModelPrefab(Clone)")));
		Assert.Equal ("ContentHolder", Find ("ModelPrefab(Clone)").transform.parent.gameObject.name);
		Assert.True (File.Exists (Files + "robot/AndroidModels/androidbundle") && File.Exists (Files + "robot/iOSModels/iosbundle"));

		// Loaded again after another target, it replaces the first model.
		Model ("chair", "", "o seat\n");
		Run ("lose robot", "see chair");
		Assert.True (Until (() => Shown ("seat")));
		Run ("lose chair", "see robot");
		Assert.True (Until (() => Shown ("ModelPrefab(Clone)")));
		Frames (1);
		Assert.Single (Player.Objects, o => o.name == "ModelPrefab(Clone)");
	}

	[Fact]
	public void CachedContentShowsOfflineAndALargerUpdatedDownloadsItAgain ()
	{
		Targets ();
		Model ("chair", "<UPDATED>1</UPDATED>", "o old\n");
		Assert.True (Start ());
		Run ("see chair");
		Assert.True (Until (() => Shown ("old")));

		Assert.True (Start (false));
		Run ("see chair");
		Assert.True (Until (() => Shown ("old")));

		Model ("chair", "<UPDATED>2</UPDATED>", "o new\n");
		Assert.True (Start ());
		Run ("see chair");
		Assert.True (Until (() => Shown ("new")));
	}

	[Fact]
	public void CacheEvictsTheLeastRecentlyUsedItemButKeepsThree ()
	{
		HostScene.Load (data, "demo", null);
		Directory.CreateDirectory (Files);
		string[] ids = { "a", "b", "c", "d" };
		for (int i = 0; i < ids.Length; i++)
		{
			File.WriteAllText (Files + ids[i] + ".meta", ids[i] == "b" ? "<RECO><FILENAME>b-file</FILENAME></RECO>" : "<RECO><TYPE>model</TYPE></RECO>");
			File.WriteAllText (Files + ids[i] + ".zip", "");
			PlayerPrefs.SetString (ids[i], new[] { "4", "1", "3", "2" }[i]);
		}
		Sparse (Files + "b-file.mp4");
		Frames (1);
		Assert.Equal ("d c a", string.Join (" ", Find ("Managers").GetComponent<GMAContentManager> ().existedContents.Select (c => c.id)));
		Assert.False (File.Exists (Files + "b-file.mp4") || File.Exists (Files + "b.meta"));
		Assert.Equal ("", PlayerPrefs.GetString ("b"));

		Sparse (Files + "d.zip");
		HostScene.Load (data, "demo", null);
		Frames (1);
		Assert.True (File.Exists (Files + "d.meta") && new FileInfo (Files + "d.zip").Length > 100 << 20);
	}

	private static void Sparse (string path)
	{
		using (FileStream file = File.Create (path))
			file.SetLength (101L << 20);
	}

	[Fact]
	public void OverlayFollowsTheOrientationAndItsButtonsWork ()
	{
		Targets ();
		Model ("chair", "<PHONE>+15550100</PHONE><URL>http://shop.example/</URL>", "o seat\n");
		Assert.True (Start ());
		Run ("see chair");
		Assert.True (Until (() => Shown ("seat")));

		Run ("orient LandscapeRight");
		Frames (1);
		Assert.True (Shown ("LandscapeRight") && !Shown ("PortraitUp"));
		Run ("orient FaceUp -0.5 0.1");
		Frames (1);
		Assert.True (Shown ("LandscapeLeft"));
		Run ("orient FaceUp 0.1 0.5");
		Frames (1);
		Assert.True (Shown ("PortraitDown"));

		Run ("click Call", "click Go", "click HelpButton");
		Frames (1);
		Assert.Contains ("OpenURL tel:+15550100\n", Log);
		Assert.Contains ("OpenURL http://shop.example/\n", Log);
		Assert.True (Shown ("Help"));
		Run ("click CloseHelp");
		Frames (1);
		Assert.False (Shown ("Help"));
	}

	[Fact]
	public void OnScreenLogShowsPrefixedLinesUntilClearedOrDisabled ()
	{
		HostScene.Load (data, "demo", null);
		Text console = Find ("Console").GetComponent<Text> ();
		GMALogger.Log ("one");
		GMALogger.LogWarning ("two");
		GMALogger.LogError ("three");
		Assert.Equal ("one\n!!!!!two\n?????three\n", console.text);

		Run ("click Clear");
		Assert.Equal ("", console.text);
		Find ("Console").GetComponent<GMALogger> ().disable = true;
		GMALogger.Log ("silenced");
		Assert.Equal ("", console.text);
		Assert.DoesNotContain ("silenced", Log);
	}

	[Fact]
	public void SiteButtonOpensItsAddress ()
	{
		HostScene.Load (data, "demo", null);
		Run ("click Site");
		Assert.Contains ("OpenURL http://www.example.com/\n", Log);
	}

	public class Listener : MonoBehaviour
	{
		public List<string> heard = new List<string> ();

		public void SingleTap () { heard.Add ("SingleTap"); }
		public void DoubleTap () { heard.Add ("DoubleTap"); }
		public void Hold () { heard.Add ("Hold"); }
		public void OnPinch (float ratio) { heard.Add ("OnPinch " + ratio.ToString (CultureInfo.InvariantCulture)); }
		public void OnRotate (float angle) { heard.Add ("OnRotate " + angle.ToString ("0.00", CultureInfo.InvariantCulture)); }
		public void OnDrag (Vector2 delta) { heard.Add ("OnDrag " + delta.x + " " + delta.y); }
	}

	[Fact]
	public void TouchesReachTheListenerAndBackQuits ()
	{
		HostScene.Load (data, "demo", null);
		Listener listener = new GameObject ("Listener").AddComponent<Listener> ();
		Find ("Canvas").GetComponent<GMATouchController> ().listener = listener.gameObject;

		Tap ();
		Tap ();
		DoubleTap ();
		Run ("down 0 5 5");
		Frames (50);
		Run ("down 1 105 5", "move 1 5 205");
		Frames (1);
		Run ("move 1 5 305");
		Frames (1);
		Run ("up 1", "move 0 15 10");
		Frames (1);
		Assert.Equal ("SingleTap SingleTap DoubleTap Hold OnRotate -1.57 OnPinch 2 OnPinch 1.5 OnDrag 10 5", string.Join (" ", listener.heard));

		Run ("back");
		Frames (1);
		Assert.True (Player.quit);
	}
}
