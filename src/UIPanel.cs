using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One overlay of UIManager, for one device orientation.
/// </summary>
public class UIPanel : MonoBehaviour
{
	public Button btnCall;
	public Button btnGo;
	public Button share;
	public GameObject help;
}
