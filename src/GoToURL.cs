using UnityEngine;

/// <summary>
/// Component that opens a fixed address set in the inspector.
/// </summary>
public class GoToURL : MonoBehaviour
{
	public string url;
	public string id;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Passes url unchanged to the platform's default handler.
	/// </summary>
	public void Go ()
	{
		Application.OpenURL (url);
	}
}
