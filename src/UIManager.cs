/*
 * Each frame, picks one of four UIPanel layouts from the device orientation, or from accelerometer
 * tilt when the device lies flat, and shows only that panel. It then reapplies remembered flags
 * for the call, go, help and share elements. The Show and Hide methods set those flags and update
 * the current panel at once, so the choices survive a switch of panel. GoToUrl and Call open the
 * stored url or phone string. The first instance to run Awake becomes the shared one.
 */
using UnityEngine;

public class UIManager : MonoBehaviour
{

	public enum Orientation
	{
		portraitUp,
		portraitDown,
		landscapeLeft,
		landscapeRight
	}

	/// <summary>
	/// Set by the first Awake; Instance() returns null until then.
	/// </summary>
	private static UIManager instance;

	public Orientation orientation;

	public UIPanel uiPortraitUp;
	public UIPanel uiPortraitDown;
	public UIPanel uiLandscapeLeft;
	public UIPanel uiLandscapeRight;

	private UIPanel currentUI;

	private string url;
	private string phone;
	private string id;

	private bool showURL;
	private bool showPhone;
	private bool showHelp;
	private bool showShare;

	public bool dontUpdate;

	public static UIManager Instance ()
	{
		return instance;
	}

	void Awake ()
	{
		if (instance == null) {
			instance = this;
		} else {
			// Removes only this duplicate component, not its GameObject.
			Destroy (this);
		}
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// While set, currentUI and panel visibility stay frozen because ShowMenu is skipped.
		if (dontUpdate) {
			return;
		}

		// Default used when no branch below matches; orientation keeps its previous value in that
		// case.
		currentUI = uiPortraitUp;

		if (Input.deviceOrientation == DeviceOrientation.Portrait) {
			currentUI = uiPortraitUp;
			orientation = Orientation.portraitUp;
		}
		if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown) {
			currentUI = uiPortraitDown;
			orientation = Orientation.portraitDown;

		}
		if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft) {
			currentUI = uiLandscapeLeft;
			orientation = Orientation.landscapeLeft;
		}
		if (Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
			currentUI = uiLandscapeRight;
			orientation = Orientation.landscapeRight;
		}
		// Lying flat, the larger tilt axis decides, with a 0.2 dead zone. Example: acceleration
		// (-0.5, 0.1) gives 0.5 > 0.1 and x < -0.2, so landscape left; (0.1, 0.15) matches nothing
		// and keeps portrait up.
		if (Input.deviceOrientation == DeviceOrientation.FaceDown || Input.deviceOrientation == DeviceOrientation.FaceUp) {
			if (Mathf.Abs (Input.acceleration.x) > Mathf.Abs (Input.acceleration.y)) {
				if (Input.acceleration.x < -0.2f) {
					currentUI = uiLandscapeLeft;
					orientation = Orientation.landscapeLeft;
				}
				if (Input.acceleration.x > 0.2f) {
					currentUI = uiLandscapeRight;
					orientation = Orientation.landscapeRight;
				}
			} else {
				if (Input.acceleration.y < -0.2f) {
					currentUI = uiPortraitUp;
					orientation = Orientation.portraitUp;
				}
				if (Input.acceleration.y > 0.2f) {
					currentUI = uiPortraitDown;
					orientation = Orientation.portraitDown;

				}
			}

		}

		ShowMenu ();

	}

	/// <summary>
	/// Hides all four panels first so only currentUI stays active, then copies each flag onto that
	/// panel's element.
	/// </summary>
	public void ShowMenu ()
	{
		uiPortraitUp.gameObject.SetActive (false);
		uiPortraitDown.gameObject.SetActive (false);
		uiLandscapeLeft.gameObject.SetActive (false);
		uiLandscapeRight.gameObject.SetActive (false);
		if (currentUI != null) {
			currentUI.gameObject.SetActive (true);

			if (showPhone) {
				currentUI.btnCall.gameObject.SetActive (true);
			} else {
				currentUI.btnCall.gameObject.SetActive (false);
			}

			if (showURL) {
				currentUI.btnGo.gameObject.SetActive (true);
			} else {
				currentUI.btnGo.gameObject.SetActive (false);
			}

			if (showHelp) {
				currentUI.help.gameObject.SetActive (true);
			} else {
				currentUI.help.gameObject.SetActive (false);
			}

			if (showShare) {
				currentUI.share.gameObject.SetActive (true);
			} else {
				currentUI.share.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// id is shared with ShowButtonPhone, so the latest call of either sets it.
	/// </summary>
	public void ShowButtonWWW (string id, string url)
	{
		this.id = id;
		this.url = url;
		showURL = true;

		if (currentUI != null) {
			currentUI.btnGo.gameObject.SetActive (true);
		}
	}

	public void HideButtonWWW ()
	{
		showURL = false;

		if (currentUI != null) {
			currentUI.btnGo.gameObject.SetActive (false);
		}
	}

	public void ShowButtonPhone (string id, string phone)
	{

		Debug.Log ("[UIManager.ShowButtonPhone] " + id + " " + phone);

		this.id = id;
		this.phone = phone;
		showPhone = true;

		if (currentUI != null) {
			currentUI.btnCall.gameObject.SetActive (true);
		}
	}

	public void HideButtonPhone ()
	{
		showPhone = false;

		if (currentUI != null) {
			currentUI.btnCall.gameObject.SetActive (false);
		}
	}

	public void ShowButtonShare ()
	{
		showShare = true;

		if (currentUI != null) {

			currentUI.share.gameObject.SetActive (true);
		}
	}

	public void HideButtonShare ()
	{
		showShare = false;

		if (currentUI != null) {
			currentUI.share.gameObject.SetActive (false);
		}
	}

	public void ShowHelp ()
	{
		showHelp = true;

		if (currentUI != null) {
			currentUI.help.gameObject.SetActive (true);
		}
	}

	public void HideHelp ()
	{
		showHelp = false;

		if (currentUI != null) {
			currentUI.help.gameObject.SetActive (false);
		}
	}

	public void GoToUrl ()
	{
		Application.OpenURL (url);
	}

	/// <summary>
	/// phone is passed unchanged to OpenURL, so it needs a form the platform can open as a URL.
	/// </summary>
	public void Call ()
	{
		Application.OpenURL (phone);
	}

}
