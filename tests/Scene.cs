using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

// Each test loads the host's scene with a fresh persistentDataPath and a content folder of its own.
public abstract class Scene : IDisposable
{
	private readonly string root = Path.Combine (Path.GetTempPath (), "scene-" + Guid.NewGuid ().ToString ("N"));
	private readonly TextWriter stdout = Console.Out;
	private readonly StringWriter output = new StringWriter ();
	protected readonly string data, content, Files;

	protected Scene ()
	{
		data = root + "/data";
		content = root + "/content";
		// Ends in a slash because Playing appends the file name directly.
		Files = data + "/Files/";
		Directory.CreateDirectory (root);
		// Console output is captured for Log until Dispose restores it.
		Console.SetOut (output);
	}

	public void Dispose ()
	{
		// The static world is emptied before the next test loads its scene.
		Player.Unload ();
		Console.SetOut (stdout);
		Directory.Delete (root, true);
	}

	protected string Log { get { return output.ToString (); } }

	protected void Serve (string path, object body)
	{
		Directory.CreateDirectory (Path.GetDirectoryName (content + "/" + path));
		// Any body other than a string is cast to byte[].
		if (body is string)
			File.WriteAllText (content + "/" + path, (string)body);
		else
			File.WriteAllBytes (content + "/" + path, (byte[])body);
	}

	protected static byte[] Zip (params string[] namesAndTexts)
	{
		MemoryStream zip = new MemoryStream ();
		using (ZipArchive archive = new ZipArchive (zip, ZipArchiveMode.Create))
			for (int i = 0; i < namesAndTexts.Length; i += 2)
				using (StreamWriter entry = new StreamWriter (archive.CreateEntry (namesAndTexts[i]).Open ()))
					entry.Write (namesAndTexts[i + 1]);
		// Read only after the archive is disposed, since the zip's central directory is written on
		// dispose.
		return zip.ToArray ();
	}

	protected static string Config (int updated, params string[] datasets)
	{
		return "<APP>" + string.Concat (datasets.Select (d => "<DATASET><NAME>" + d + "</NAME><UPDATED>" + updated + "</UPDATED></DATASET>")) + "</APP>";
	}

	protected static byte[] Dataset (string name, params string[] targets)
	{
		return Zip (name + ".xml", "<QCARConfig>" + string.Concat (targets.Select (t => "<ImageTarget name=\"" + t + "\"/>")) + "</QCARConfig>", name + ".dat", "");
	}

	// The datasets "cards" (clip, chair, robot) and "more" (other).
	protected void Targets ()
	{
		Serve ("content.example/apps/demo.xml", Config (1, "cards", "more"));
		Serve ("content.example/vuforia-zips/cards.zip", Dataset ("cards", "clip", "chair", "robot"));
		Serve ("content.example/vuforia-zips/more.zip", Dataset ("more", "other"));
	}

	protected void Video (string target, int width, int height, string meta)
	{
		Serve ("content.example/recos/" + target + ".xml", "<RECO><TYPE>video</TYPE><FILENAME>" + target + "-file</FILENAME>" + meta + "</RECO>");
		// The 76 zero bytes fill the tkhd fields ahead of the size (ISO BMFF version 0), and width
		// and height follow as 16.16 fixed point, so 640 becomes 0x02800000. Sizes from 32768 up
		// overflow the int.
		byte[] tkhd = Box ("tkhd", new byte[76], Word (width << 16), Word (height << 16));
		Serve ("content.example/videos/recos/" + target + "-file.mp4", Box ("ftyp", new byte[8]).Concat (Box ("moov", Box ("trak", tkhd))).ToArray ());
	}

	// An MP4 box: size, type, body.
	private static byte[] Box (string type, params byte[][] parts)
	{
		// The size counts the 8-byte header too: an ftyp box with an 8-byte body is 16 bytes long.
		byte[] box = Word (8 + parts.Sum (p => p.Length)).Concat (Encoding.ASCII.GetBytes (type)).ToArray ();
		return box.Concat (parts.SelectMany (p => p)).ToArray ();
	}

	private static byte[] Word (int value)
	{
		byte[] word = new byte[4];
		BinaryPrimitives.WriteInt32BigEndian (word, value);
		return word;
	}

	protected void Model (string target, string meta, string obj)
	{
		Serve ("content.example/recos/" + target + ".xml", "<RECO><TYPE>model</TYPE>" + meta + "</RECO>");
		Serve ("models.example/get/zip?id=" + target, Zip (target + ".obj", obj));
	}

	// Loads the scene and runs it until the datasets are installed and their handlers registered.
	protected bool Start (bool online = true)
	{
		HostScene.Load (data, "demo", online ? content : null);
		bool installed = Until (() => !Shown ("Info"));
		// One more frame, so the handlers are registered after the Info screen hides.
		Frames (1);
		return installed;
	}

	protected bool Until (Func<bool> done)
	{
		// Gives up after 5000 frames, each followed by at least 1 ms of sleep.
		for (int i = 0; i < 5000 && !done (); i++)
		{
			HostScene.Frame ();
			Thread.Sleep (1);
		}
		// Checked once more so that a condition met on the last frame still counts.
		return done ();
	}

	protected static void Frames (int count)
	{
		for (int i = 0; i < count; i++)
			HostScene.Frame ();
	}

	protected static void Run (params string[] commands)
	{
		foreach (string command in commands)
			HostScene.Command (command);
	}

	protected static GameObject Find (string name)
	{
		return HostScene.Find (name);
	}

	protected static bool Shown (string name)
	{
		return Player.Objects.Any (o => o.name == name && o.activeInHierarchy);
	}

	protected static MediaPlayerCtrl.MEDIAPLAYER_STATE State ()
	{
		return Find ("VideoScreen").GetComponent<MediaPlayerCtrl> ().GetCurrentState ();
	}

	// The target's video plays from its saved file.
	protected bool Playing (string target)
	{
		Run ("see " + target);
		return Until (() => Log.Contains ("[VideoPlayer.Load] file://" + Files + target + "-file.mp4") && State () == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING);
	}

	protected static void Tap ()
	{
		Run ("down 0 5 5", "up 0");
		Frames (50);
	}

	protected static void DoubleTap ()
	{
		Run ("down 0 5 5", "up 0", "down 0 5 5", "up 0");
		Frames (1);
	}
}
