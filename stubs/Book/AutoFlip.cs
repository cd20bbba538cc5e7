// Stand-in for the "Book - Page Curl" asset's AutoFlip (global namespace): flips the controlled book one
// spread forward or back over PageFlipTime (simulated time); a flip asked for while one runs, or past the
// book's bound, is ignored. When the flip ends the book's page changes and Book.OnFlip is raised.
using UnityEngine;

public class AutoFlip : MonoBehaviour
{
	public Book ControledBook;
	public float PageFlipTime = 1f;

	int m_Step;
	float m_TimeLeft;

	public void FlipRightPage()
	{
		StartFlip(2);
	}

	public void FlipLeftPage()
	{
		StartFlip(-2);
	}

	void StartFlip(int step)
	{
		if (m_Step != 0 || ControledBook == null || !ControledBook.CanFlip(step)) return;
		m_Step = step;
		m_TimeLeft = PageFlipTime;
	}

	void Update()
	{
		if (m_Step == 0) return;
		m_TimeLeft -= Time.deltaTime;
		if (m_TimeLeft > 0f) return;
		int step = m_Step;
		// Cleared before OnFlip, so a listener can start the next flip.
		m_Step = 0;
		ControledBook.Flip(step);
	}
}
