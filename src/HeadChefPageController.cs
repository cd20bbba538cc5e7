/*
 * Drives one section page of the head chef book, choosing from the player level and the stored
 * page count whether the page is locked, unlockable or unlocked and showing the matching group.
 * Awake gives the page's drag targets their slot indices across the whole book. Initialize stores
 * the instance id, refreshes, registers with the optional tab and hooks the unlock button and slot
 * handlers. Refresh goes through GetPageState to Unlock, and slot changes raise tutorial events
 * when the page becomes all empty or all full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Head chef page controller.
/// </summary>
public class HeadChefPageController : MonoBehaviour
{
	/// <summary>
	/// Section number starting at 1: it is shown as the page number, compared with the stored page
	/// count and used to offset slot indices.
	/// </summary>
	[SerializeField]
	private int m_SectionId;				// section page number
	[SerializeField]
	private GameObject m_SlotGroup;
	[SerializeField]
	private GameObject m_AddPageGroup;
	[SerializeField]
	private GameObject m_LockGroup;

	[SerializeField]
	private TMP_Text m_UnlockCost;
	[SerializeField]
	private TMP_Text m_UnlockLevel;

	[SerializeField]
	private Image m_PageArt;
	[SerializeField]
	private TMP_Text m_PageNumber;
	
	[SerializeField]
	private List<SlotController> m_SlotControllers;

	[SerializeField]
	private List<SlotDragTarget> m_SlotDragTargets;

	public List<SlotController> SlotControllers {
		get {
			return m_SlotControllers;
		}
	}

	public List<SlotDragTarget> SlotDragTargets {
		get {
			return m_SlotDragTargets;
		}
	}
	
	/// <summary>
	/// Invalid takes the value 3 and is returned only when the upgrade data is missing; Refresh has
	/// no case for it, so the groups keep their current visibility.
	/// </summary>
	public enum PageState
	{
		Locked = 0,
		Unlockable = 1,
		Unlocked = 2,
		
		Invalid,
	};

	[SerializeField]
	private ResourceBookTabController tab;
	
	/// <summary>
	/// Set only by Initialize, so GetPageState looks up instance 0 until Initialize has run.
	/// </summary>
	private int m_InstanceId;

	///////////////////////////////////////////////////////////////////////////////

	public event Action<HeadChefPageController> OnUnlockButtonPressed = (a) => {};
	/// <summary>
	/// Each event starts with an empty handler, so it can be raised without a null check.
	/// </summary>
	public event Action<HeadChefPageController> OnSectionUnlockable = (a) => {};
	public event Action<HeadChefPageController> OnSectionUnlocked = (a) => {};

	public const int SLOTS_PER_SECTION = 4;

	void Awake()
	{
		SetSlotDragTargetIndex();
	}

	/// <summary>
	/// Maps local targets to book-wide slot indices, e.g. section 3 gives targets 8, 9, 10 and 11;
	/// it needs at least SLOTS_PER_SECTION entries in m_SlotDragTargets.
	/// </summary>
	void SetSlotDragTargetIndex()
	{
		for (var i = 0; i < SLOTS_PER_SECTION; i++)
		{
			m_SlotDragTargets[i].SetSlotIndex((m_SectionId - 1) * SLOTS_PER_SECTION + i);
		}
	}
	
	/// <summary>
	/// Initializes the head chef page controller.
	/// </summary>
	/// <param name="instanceId">Instance identifier.</param>
	/// <param name="HandleChefPageController">Handle chef page controller.</param>
	public void Initialize(int instanceId, Action<HeadChefPageController> HandleChefPageController)
	{
		m_InstanceId = instanceId;
		m_PageNumber.text = m_SectionId.ToString();
		
		Refresh();

		if(tab != null) {
			tab.TrackPageSection(this);
		}

		// Removing before adding keeps repeated Initialize calls from subscribing the same handler
		// twice; the slot loop below does the same.
		OnUnlockButtonPressed -= HandleChefPageController;
		OnUnlockButtonPressed += HandleChefPageController;

		for (int i = 0, count = m_SlotControllers.Count; i < count; i++)
		{
			m_SlotControllers[i].OnEmpty -= HandleSlotStateChanged;
			m_SlotControllers[i].OnEmpty += HandleSlotStateChanged;
			m_SlotControllers[i].OnWorkStarted -= HandleSlotStateChanged;
			m_SlotControllers[i].OnWorkStarted += HandleSlotStateChanged;
		}
	}

	void HandleSlotStateChanged(SlotController slotController)
	{
		// All returns true for an empty list, so a page with no slot controllers counts as empty;
		// a page with both empty and busy slots raises neither event.
		var allSlotEmpty = m_SlotControllers.All(x => SlotController.State.Empty == x.state);

		if (allSlotEmpty)
		{
			TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.CONCIERGE_BOOK_SECTION_EMPTY);
		}
		else
		{
			var allSlotFull = m_SlotControllers.All(x => SlotController.State.Empty != x.state);

			if (allSlotFull)
			{
				TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.CONCIERGE_BOOK_SECTION_FULL);
			}
		}
	}
	
	public int GetSectionId()
	{
		return m_SectionId;
	}
	
	public PageState GetPageState()
	{
		var playerLevel = ProgressionModel.Instance.currentLevel;
		// The level check comes first, so a page locked by level never reports Invalid even when
		// the data is missing.
		if(playerLevel < GameConfig.Instance.GetHeadChefPageUnlockablePlayerLevel(m_SectionId)) {
			return PageState.Locked;
		}

		var data = ProgressionModel.Instance.GetHeadChefPageUpgradeData("base_kitchen", m_InstanceId);
		if(null == data) {
			Debug.LogWarning("Missing slot upgrade progression data with uid = " + HeadChefPageUpgradeData.MakeUniqueId("base_kitchen", m_InstanceId));
			return PageState.Invalid;
		}

		// With pageCount 2, section 2 is Unlocked and sections 3 and beyond are Unlockable once
		// their level is reached.
		return (m_SectionId <= data.pageCount ? PageState.Unlocked : PageState.Unlockable);
	}

	public void OnUnlockButtonPress()
	{
		OnUnlockButtonPressed(this);
	}

	public void Refresh()
	{
		switch (GetPageState())
		{
			case PageState.Locked:
				m_SlotGroup.SetActive(false);
				m_AddPageGroup.SetActive(false);
				m_LockGroup.SetActive(true);
				m_UnlockLevel.text = string.Format (TextManager.Instance.GetText("head_chef-page_unlock_level"), GameConfig.Instance.GetHeadChefPageUnlockablePlayerLevel(m_SectionId).ToString ());
				break;
			case PageState.Unlockable:
				m_SlotGroup.SetActive(false);
				m_LockGroup.SetActive(false);
				m_AddPageGroup.SetActive(true);
				// Raised on every Refresh while the page stays unlockable, not just on the first
				// one.
				OnSectionUnlockable(this);
				break;
			case PageState.Unlocked:
				Unlock();
				break;
		}
	}

	public void Unlock(bool animateNewUnlock = false)
	{
		// Raised before the guard below, so each Refresh of an unlocked page raises it again.
		OnSectionUnlocked(this);

		// An active slot group marks the page as already unlocked, which skips the slot reset and
		// the tracking call on later refreshes.
		if (m_SlotGroup.activeSelf) return;
		
		m_LockGroup.SetActive(false);
		m_AddPageGroup.SetActive(false);

		// Marks each slot unlocked on both the controller and its slot data so that they match.
		for (var i = 0; i < m_SlotControllers.Count; i++) {	
			m_SlotControllers[i].InvalidateState();
			m_SlotControllers[i].unlockState = SlotController.UnlockState.Unlocked;
			m_SlotControllers[i].slot.isUnlocked = true;
		}

		m_SlotGroup.SetActive(true);

		GameTracker.TrackBuildingUpdateUnlock(ProgressionModel.Instance.currentLevel, 1, m_SectionId, 0, 0);
	}
}
