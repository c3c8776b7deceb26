/*
 * Totals the bytes of every file under persistentDataPath/Files, including subfolders, and returns
 * the size in MiB, logging the size and the time the scan took.
 */
using UnityEngine;
using System.IO;

public class MemoryInfo 
{
	public MemoryInfo ()
	{
	}

	public static float CalculateContentSize()
	{
		float sTime = Time.realtimeSinceStartup;
		// Dividing by 1048576 (1024 × 1024) converts bytes to MiB.
		float size = SizeOfFolder(Application.persistentDataPath + "/Files") / 1048576.0f;
		sTime = Time.realtimeSinceStartup - sTime;
		Debug.Log("Size " + size + " (" + sTime + ")");
		return size;
	}

	public static long SizeOfFolder(string path)
	{
		long size = 0;

		// A missing folder counts as 0 bytes.
		if (Directory.Exists(path))
		{
			// Add file sizes.
			string[] names = Directory.GetFiles(path);
			for (int i = 0; i < names.Length; i++)
			{
				try 
				{
					FileInfo fi = new FileInfo(names[i]);
					size += fi.Length;
				}
				catch
				{
				}
			}

			// Add subdirectory sizes.
			names = Directory.GetDirectories(path);
			for (int i = 0; i < names.Length; i++)
			{
				try
				{
					size += SizeOfFolder(names[i]);
				}
				catch 
				{
				}
			}
		}

		return size;
	}
}
