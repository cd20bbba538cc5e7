using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The "rating up" banner shown when a room reaches a higher whole star rating; it removes itself
/// after m_Duration seconds.
/// </summary>
public class RoomRatingUpFXController : MonoBehaviour
{
	[SerializeField] private TMP_Text m_RatingText;
	[SerializeField] private TMP_Text m_RatingTypeText;
	[SerializeField] private Animator m_Animator;
	[SerializeField] private float m_Duration = 2f;

	public void Show(string ratingText, string ratingTypeText)
	{
		if (m_RatingText) { m_RatingText.text = ratingText; }
		if (m_RatingTypeText) { m_RatingTypeText.text = ratingTypeText; }
		if (m_Animator) { m_Animator.SetTrigger("show"); }

		gameObject.SetActive(true);
		StartCoroutine(DestroyAfterDuration());
	}

	private IEnumerator DestroyAfterDuration()
	{
		yield return new WaitForSeconds(m_Duration);
		Destroy(gameObject);
	}
}
