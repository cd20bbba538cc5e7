/*
 * Asks the player to confirm a delete or a refresh: one of the two prompt texts is shown and the
 * button label is set to match. Either button dismisses the active popup through PopUpController
 * and then raises its own event.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Asks the player to confirm a delete or refresh.
/// </summary>
public class DeleteRefreshPopup : MonoBehaviour
{
	public event System.Action OnClose = delegate { };
	public event System.Action OnConfirm = delegate { };

	[SerializeField]
	private TMP_Text deletePromptText;
	[SerializeField]
	private TMP_Text refreshPromptText;
	[SerializeField]
	private TMP_Text buttonText;

	public void ShowRefreshPrompt()
	{
		deletePromptText.gameObject.SetActive(false);
		refreshPromptText.gameObject.SetActive(true);
		buttonText.text = "Refresh";
	}
	public void ShowDeletePrompt()
	{
		deletePromptText.gameObject.SetActive(true);
		refreshPromptText.gameObject.SetActive(false);
		buttonText.text = "Delete";
	}

	#region Assets hook
	/// <summary>
	/// Assets hook.
	/// </summary>
	public void onClose()
	{
		// The dismiss happens before OnClose runs, so handlers run after the popup has been asked
		// to close.
		PopUpController.Instance.DismissPopup();
		OnClose();
	}

	/// <summary>
	/// Assets hook.
	/// </summary>
	public void onConfirm()
	{
		PopUpController.Instance.DismissPopup();
		OnConfirm();
	}
	#endregion
}
