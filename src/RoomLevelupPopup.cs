/*
 * Marked obsolete. Initialize passes the star count to the Animator's "star" integer, and
 * HandleAnimationComplete shows the popup close button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Obsolete()]
[RequireComponent(typeof(Animator))]
public class RoomLevelupPopup : MonoBehaviour
{
	public void Initialize(int nextStar)
	{
		var m_Animator = GetComponent<Animator>();
		m_Animator.SetInteger("star", nextStar);
	}

	public void HandleAnimationComplete()
	{
		// Show close button.
		PopUpController.Instance.ShowCloseButton(true);
	}
}
