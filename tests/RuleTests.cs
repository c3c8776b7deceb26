using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules and error paths that the jobs rest on.
public class RuleTests : Scene
{
	[Fact]
	public void ConfigKeepsNamedDatasetsInsideTheirFolders ()
	{
		HostScene.Load (data, "demo", null);
		Directory.CreateDirectory (Files);
		File.WriteAllText (Files + "demo.xml", "<APP><DATASET><UPDATED>5</UPDATED></DATASET>"
			+ "<DATASET><NAME>a</NAME><UPDATED>2</UPDATED></DATASET><DATASET><NAME>a</NAME><UPDATED>9</UPDATED></DATASET>"
			+ "<DATASET><NAME>b</NAME><UPDATED>new</UPDATED></DATASET><DATASET><NAME>../c</NAME></DATASET>"
			+ "<DATASET><NAME>d/../../Files/e</NAME></DATASET></APP>");
		Dictionary<string, uint> config = Find ("Managers").GetComponent<GMADatasetManager> ().ReadLocalConfig ();
		Assert.Equal (new Dictionary<string, uint> { { "a", 2 }, { "b", 0 } }, config);
	}

	[Fact]
	public void OnlyReadableMetaFilesAreReadAtStart ()
	{
		HostScene.Load (data, "demo", null);
		Directory.CreateDirectory (Files);
		File.WriteAllText (Files + "README", "");
		File.WriteAllText (Files + "demo.xml", "<APP/>");
		File.WriteAllText (Files + "bad.meta", "not xml");
		File.WriteAllText (Files + "good.meta", "<RECO><TYPE>model</TYPE></RECO>");
		Frames (1);
		Assert.Equal ("good", string.Join (" ", Find ("Managers").GetComponent<GMAContentManager> ().existedContents.Select (c => c.id)));
	}

	[Fact]
	public void FailedDownloadsAreLogged ()
	{
		Targets ();
		// A dataset that fails to load or download is passed over.
		Serve ("content.example/apps/demo.xml", Config (1, "bad", "gone", "cards"));
		Serve ("content.example/vuforia-zips/bad.zip", Zip ("bad.xml", "not xml", "bad.dat", ""));
		Serve ("content.example/recos/chair.xml", "<RECO><TYPE>model</TYPE></RECO>");
		Assert.True (Start ());
		Assert.Contains ("[Dataset.DownloadAndInstall] http://content.example/vuforia-zips/gone.zip failed:404 Not Found", Log);

		Run ("see chair");
		Assert.True (Until (() => Log.Contains ("[GMAContent.DownloadError] http://models.example/get/zip?id=chair failed:404 Not Found")));
		Run ("lose chair", "see robot");
		Assert.True (Until (() => Log.Contains ("No saved meta for robot")));
		Assert.Contains ("[GMASceneManager.MetaDownloadError] http://content.example/recos/robot.xml failed:404 Not Found", Log);
	}

	[Fact]
	public void VideoIsScaledByItsAspectIgnoresAnotherPathAndShowsAgainAfterAReload ()
	{
		Targets ();
		Video ("clip", 1080, 1920, "<PHONE>1</PHONE>");
		Video ("other", 1920, 1080, "<ASPECT>2</ASPECT>");
		Assert.True (Start ());
		Assert.True (Playing ("clip"));
		Transform screen = Find ("VideoScreen").transform;
		Assert.Equal ("(0.056, 0.1, 0.1)", screen.localScale.ToString ());

		GMAVideoContent clip = (GMAVideoContent)Find ("Managers").GetComponent<GMAContentManager> ().existedContents.Last ();
		screen.localScale = Vector3.one;
		clip.VideoReady ("file:///elsewhere.mp4");
		Assert.Equal ("(1, 1, 1)", screen.localScale.ToString ());
		// A download that ends while the video plays reloads it from the saved file.
		WWW saved = new WWW ("file://" + Files + "clip-file.mp4");
		Assert.True (Until (() => saved.isDone));
		clip.DownloadFinished (saved);
		Assert.True (Until (() => State () == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING));

		Run ("lose clip");
		Assert.True (Playing ("other"));
		Assert.Equal ("(0.05, 0.1, 0.028)", screen.localScale.ToString ());

		Run ("lose other", "see clip");
		Assert.True (Until (() => Shown ("Call")));
		Assert.Equal ("(0.056, 0.1, 0.1)", screen.localScale.ToString ());
	}
}
