// Stand-in for the zipit zip plug-in: hands on to .NET's System.IO.Compression.
using System.IO.Compression;

public class zipit
{
	// Unpacks every entry into folder, replacing files already there.
	public static void UnZip (string zipFile, string folder)
	{
		ZipFile.ExtractToDirectory (zipFile, folder, true);
	}
}
