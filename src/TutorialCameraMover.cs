using UnityEngine;

/// <summary>
/// A tutorial step that moves the camera to target (panning, or entering it as a room) when it is
/// enabled. The next step is started first, so it can wait for CAMERA_PAN_FINISHED; with none,
/// the tutorial sequence ends.
/// </summary>
public class TutorialCameraMover : MonoBehaviour
{
	public GameObject target;
	public bool transitionToRoomView = false;
	public bool shouldZoom = true;
	public float zoomLevel = 0.8f;

	public TutorialEventHandler nextEvent = null;
	public TutorialController nextScreen = null;

	private void OnEnable()
	{
		if (null != nextEvent)
		{
			nextEvent.Listen();
			nextEvent.gameObject.SetActive(true);
		}

		if (null != target)
		{
			TutorialGameActions.MoveCamera(target, transitionToRoomView, shouldZoom, zoomLevel);
		}
		else
		{
			Debug.LogWarning(gameObject.name + ": no camera target.");
		}

		if (null != nextScreen)
		{
			nextScreen.OpenScreen(nextScreen.GetComponent<Animator>());
		}
		else if (null == nextEvent)
		{
			HintSystem.EndTutorialSequence();
		}
	}
}
