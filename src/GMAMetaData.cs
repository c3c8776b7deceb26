using UnityEngine;
using System;
using System.Globalization;
using System.Xml;

/// <summary>
/// One content item's meta data, read from the xml of its meta file, e.g.
/// &lt;RECO&gt;&lt;TYPE&gt;video&lt;/TYPE&gt;&lt;UPDATED&gt;3&lt;/UPDATED&gt;&lt;POSITION&gt;0 0.1 0&lt;/POSITION&gt;&lt;/RECO&gt;.
/// </summary>
public class GMAMetaData
{
	public enum Type {video, model, unitymodel};

	public string id;
	public Type type;
	public uint updated;
	// True for meta data fresh from the server; GMAContentManager.Start clears it for saved ones.
	public bool redownload = true;
	public string fileName = string.Empty;
	public string phone = string.Empty;
	public string url = string.Empty;
	public bool share;
	public float aspect;
	public Vector3 position;
	public Vector3 scale = Vector3.one;
	// Radians
	public Vector3 rotation;

	/// <summary>
	/// A missing or bad value keeps its default. Data that is not xml throws, so that
	/// GMAContentManager.Start skips an unreadable meta file.
	/// </summary>
	public GMAMetaData (string id, string data)
	{
		this.id = id;

		XmlDocument xmlDoc = new XmlDocument();
		// Clearing the resolver keeps LoadXml from fetching external entities or DTDs.
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml (data);
		XmlNode node = xmlDoc.DocumentElement;

		Enum.TryParse (Read (node, "TYPE"), out type);
		uint.TryParse (Read (node, "UPDATED"), out updated);
		fileName = Read (node, "FILENAME") ?? fileName;
		phone = Read (node, "PHONE") ?? phone;
		url = Read (node, "URL") ?? url;
		bool.TryParse (Read (node, "SHARE"), out share);
		float.TryParse (Read (node, "ASPECT"), NumberStyles.Float, CultureInfo.InvariantCulture, out aspect);
		position = ReadVector (node, "POSITION", position);
		scale = ReadVector (node, "SCALE", scale);
		rotation = ReadVector (node, "ROTATION", rotation);
	}

	private static string Read (XmlNode node, string name)
	{
		XmlNode child = node.SelectSingleNode (name);
		return child == null ? null : child.InnerText.Trim ();
	}

	// Three numbers split by spaces, e.g. "0 0.1 0".
	private static Vector3 ReadVector (XmlNode node, string name, Vector3 value)
	{
		string[] parts = (Read (node, name) ?? string.Empty).Split (new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
		float x, y, z;
		if (parts.Length == 3
		    && float.TryParse (parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
		    && float.TryParse (parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
		    && float.TryParse (parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
		{
			return new Vector3 (x, y, z);
		}
		return value;
	}
}
