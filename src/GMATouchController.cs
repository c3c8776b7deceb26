/*
 * Turns pointer events on this object into gestures and sends them by name to `listener` through
 * SendMessage, so a listener without a matching method is simply skipped. OnPointerDown and
 * OnPointerUp keep the list of active pointers. Update reads that list every frame: a tap timer
 * decides between single tap, hold and double tap, two pointers give pinch and rotation relative
 * to where the second one landed, and one pointer gives drag deltas.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GMATouchController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {

	private List<PointerEventData> touches = new List<PointerEventData>();

	/// <summary>
	/// Seconds left in the tap window; each pointer down sets it to dcSpeed, and Update counts it
	/// down.
	/// </summary>
	private float firstTap;
	private float startLength;
	private Vector2 startVector = Vector2.zero;
	/// <summary>
	/// prevPinch and prevAlpha hold the last sent scale and angle, so each message carries only the
	/// change since the last frame.
	/// </summary>
	private float prevAlpha, prevPinch = 1f;
	public float dcSpeed = 0.7f;

	public GameObject listener;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		if(Input.GetKey(KeyCode.Escape)) {
			Application.Quit();
		}

		//Check for tap
		if(firstTap>0) {
			firstTap -= Time.deltaTime;
			// When the window runs out with no pointer down, the tap counts as single; with
			// exactly one pointer still down it counts as a hold; with two or more, neither is
			// sent.
			if(firstTap<=0 && touches.Count == 0) {
				SingleTap();
			}
			if(firstTap<=0 && touches.Count == 1) {
				Hold();
			}
		}

		if(touches.Count>1) {

			//Pinch
			Vector2 v = touches[1].position - touches[0].position;
			float l = v.magnitude;
			float pinch = prevPinch;
			// Distances under 10 pixels at the start, or under 1 now, keep the previous scale; for
			// example, a start of 100 and a current 150 give 1.5.
			if(startLength>=10f && l>=1f) {
				pinch = l / startLength;
			}
			
			//Rotate
			float alpha = prevAlpha;
			if(startLength>=10f && l>=1) {
				v.Normalize();
				float dot = Vector2.Dot(v, startVector);
				float det = v.x * startVector.y - v.y * startVector.x;
				// The unsigned angle comes from acos of the dot product of the two unit vectors,
				// and the sign comes from their 2D cross product.
				alpha = Mathf.Acos(dot);
				if(det<0)
					alpha = -alpha;
			}
			
			//Delta angle
			float da = 0;
			// Acos returns NaN when rounding pushes the dot product past 1; that frame then sends
			// no rotation.
			if(!float.IsNaN(alpha))
				da = alpha - prevAlpha;
			if(da!=0) {
				if(listener!=null) {
					listener.SendMessage( "OnRotate", da, SendMessageOptions.DontRequireReceiver );
				}
				prevAlpha = alpha;
			}

			if(listener!=null) {
				// The scale is sent as a ratio to the last frame; for example, a previous 1.2 and
				// a current 1.5 send 1.25.
				listener.SendMessage( "OnPinch", pinch/prevPinch, SendMessageOptions.DontRequireReceiver );
			}
			prevPinch = pinch;
		}
		if(touches.Count==1) {
			if(listener!=null) {
				if(touches[0].delta.magnitude>0) {
					listener.SendMessage( "OnDrag", touches[0].delta, SendMessageOptions.DontRequireReceiver );
				}
			}
		}
	}


	public void OnPointerDown (PointerEventData data) {
		
		//Test Double Tap
		if(touches.Count==0 && firstTap>0) {
			DoubleTap();
		} else {
			firstTap = dcSpeed;
		}

		if(!touches.Contains(data)) {
			// The second pointer fixes the baseline distance and direction for pinch and rotation,
			// and resets both gestures.
			if(touches.Count==1) {
				Vector2 delta = data.position - touches[0].position;
				startLength = delta.magnitude;
				prevPinch = 1f;
				prevAlpha = 0f;
				if(startLength>=10) {
					delta.Normalize();
					startVector = delta;
				} else {
					startVector = Vector2.zero;
				}
			}
			touches.Add(data);
		}
	}
	public void OnPointerUp (PointerEventData data) {
		if(touches.Contains(data)) {
			touches.Remove(data);
		}
	}

	public void OnDrag (PointerEventData data) {
	}

	public void DoubleTap() {
		firstTap = 0;
		if(listener!=null) {
			listener.SendMessage( "DoubleTap", SendMessageOptions.DontRequireReceiver );
		}
	}
	public void SingleTap() {
		firstTap = 0;
		if(listener!=null) {
			listener.SendMessage( "SingleTap", SendMessageOptions.DontRequireReceiver );
		}
	}
	public void Hold() {
		firstTap = 0;
		if(listener!=null) {
			listener.SendMessage( "Hold", SendMessageOptions.DontRequireReceiver );
		}
	}

}
