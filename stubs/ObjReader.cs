// Stand-in for the ObjReader OBJ-loader plug-in: reads the objects and groups of an OBJ file into
// new GameObjects; no meshes or materials are built.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ObjReader
{
	public static ObjReader use = new ObjReader ();

	// One object for each "o NAME" or "g NAME" line, in file order; geometry before any of them
	// makes one object named after the file. Null when the file can't be read.
	public GameObject[] ConvertFile (string path, bool useMtl, Material standardMaterial, Material transparentMaterial)
	{
		string[] lines;
		try
		{
			lines = File.ReadAllLines (path);
		}
		catch
		{
			return null;
		}
		List<GameObject> objects = new List<GameObject> ();
		foreach (string line in lines)
		{
			string[] words = line.Trim ().Split (new char[] { ' ', '\t' }, 2);
			if (words[0] == "o" || words[0] == "g")
			{
				objects.Add (new GameObject (words.Length > 1 ? words[1].Trim () : Path.GetFileNameWithoutExtension (path)));
			}
			else if (objects.Count == 0 && (words[0] == "v" || words[0] == "vt" || words[0] == "vn" || words[0] == "f"))
			{
				objects.Add (new GameObject (Path.GetFileNameWithoutExtension (path)));
			}
		}
		return objects.ToArray ();
	}
}
