/*
 * Registers on Start with the TrackableBehaviour on the same object and turns its state changes
 * into GMASceneManager calls carrying the trackable's name: TargetFound when the new status counts
 * as found, TargetLost when only the previous one did.
 */
using UnityEngine;
using Vuforia;

/// <summary>
/// Tells GMASceneManager when the image target on this object is found or lost.
/// </summary>
public class GMATrackableEventHandler : MonoBehaviour, ITrackableEventHandler
{
	private TrackableBehaviour trackableBehaviour;

	void Start ()
	{
		trackableBehaviour = GetComponent<TrackableBehaviour> ();
		if (trackableBehaviour != null)
		{
			trackableBehaviour.RegisterTrackableEventHandler (this);
		}
	}

	public void OnTrackableStateChanged (TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
	{
		// A change between two found statuses, such as DETECTED to TRACKED, calls TargetFound
		// again.
		if (IsFound (newStatus))
		{
			GMASceneManager.Instance ().TargetFound (trackableBehaviour.TrackableName);
		}
		else if (IsFound (previousStatus))
		{
			GMASceneManager.Instance ().TargetLost (trackableBehaviour.TrackableName);
		}
	}

	private static bool IsFound (TrackableBehaviour.Status status)
	{
		return status == TrackableBehaviour.Status.DETECTED
			|| status == TrackableBehaviour.Status.TRACKED
			|| status == TrackableBehaviour.Status.EXTENDED_TRACKED;
	}
}
