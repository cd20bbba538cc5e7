// Stand-in for the "Book - Page Curl" asset's Book (global namespace), as the game's edited copy is called:
// the page state of the mill book. A spread is two pages, so currentPage moves in steps of 2; the flip
// itself (its animation) is AutoFlip's. OnFlip is raised after each flip.
using UnityEngine;
using UnityEngine.Events;

public class Book : MonoBehaviour
{
	public int currentPage = 0;
	public UnityEvent OnFlip = new UnityEvent();

	int m_MinPage = 0;
	int m_MaxPage = int.MaxValue;

	/// <summary>Limits the pages the book can be flipped to; the current page is brought inside.</summary>
	public void SetCurrentPageBound(int min, int max)
	{
		m_MinPage = min;
		m_MaxPage = max;
		currentPage = Mathf.Clamp(currentPage, m_MinPage, m_MaxPage);
	}

	/// <summary>Ends a page the player is dragging by hand. Pages are only flipped by AutoFlip here, so no
	/// page is ever held and there is nothing to release.</summary>
	public void ReleasePage(bool instant)
	{
	}

	internal bool CanFlip(int step)
	{
		int page = currentPage + step;
		return page >= m_MinPage && page <= m_MaxPage;
	}

	internal void Flip(int step)
	{
		currentPage += step;
		OnFlip.Invoke();
	}
}
