using UnityEngine;

/// <summary>
/// Beside a tutorial step: when the step is enabled, SetFilter sets the transition key that decides
/// which TutorialTransitionTarget the player may enter; an empty key allows every transition.
/// </summary>
public class TutorialTransitionControl : MonoBehaviour
{
	public string transitionKey = string.Empty;

	public void SetFilter()
	{
		TutorialGameActions.SetTransitionTargetKey(transitionKey ?? string.Empty);
	}
}
