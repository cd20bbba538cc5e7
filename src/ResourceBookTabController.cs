/*
 * Drives one book tab: it highlights the selected tab, flips the book page by page to reach a
 * clicked tab, and shows a badge summarising its page section. A section is followed through its
 * Locked, Unlockable and Unlocked events. Once unlocked, its slot controllers feed counters of
 * total slots, busy slots and ready products. The active tab and the flipping flag are static, so
 * all tabs share one selection and one flip in progress. Flips started by a click are chained from
 * the book's OnFlip callback until the count runs out.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ResourceBookTabController : MonoBehaviour {
    private static ResourceBookTabController ActiveTab = null;
    private static bool isFlipping;

    private int tabId;
    private int totalSlots;
    private int usedSlots;
    private int readyProducts;


    [SerializeField]
    private Image background;
    [SerializeField]
    private TMP_Text index;
    [SerializeField]
    private Image lockIcon;
    [SerializeField]
    private Button tabButton;
    [SerializeField]
    private Image badge;
    [SerializeField]
    private TMP_Text badgeText;
    [SerializeField]
    private Sprite tickIcon;
    [SerializeField]
    private Sprite notificationIcon;
    [SerializeField]
    private Color selectedTabColor;
    [SerializeField]
    private Color tabColor;
    [SerializeField]
    private AutoFlip autoFlip;

    HeadChefPageController.PageState pageState;
    bool unlockable;

    void Start() {
        UpdateBadge();
        autoFlip.ControledBook.OnFlip.AddListener(PageFlipped);
    }

    public void Initialize(int id) {
        tabId = id;
        if (tabId == 1 && ActiveTab == null) {
            SetActive(this);
        }
    }

    /// <summary>
    /// Only the next state change is subscribed: a locked section waits for unlockable, and an
    /// unlockable one waits for unlocked. Sections whose id gives id % 4 == 1 (1, 5, 9 and so on)
    /// raise the tab's unlockable flag.
    /// </summary>
    public void TrackPageSection(HeadChefPageController section) {
        pageState = section.GetPageState();
        if (pageState == HeadChefPageController.PageState.Unlocked) {
            TrackSlots(section);
            gameObject.SetActive(true);
        }
        else if (pageState == HeadChefPageController.PageState.Unlockable) {
            section.OnSectionUnlocked += onSectionUnlocked;
            if (section.GetSectionId() % 4 == 1) {
                unlockable = true;
            }
            gameObject.SetActive(true);
        }
        else if (pageState == HeadChefPageController.PageState.Locked) {
            section.OnSectionUnlockable += onSectionUnlockable;
        }
        UpdateBadge();
    }


    void onSectionUnlockable(HeadChefPageController section) {
        pageState = section.GetPageState();

        section.OnSectionUnlockable -= onSectionUnlockable;
        section.OnSectionUnlocked += onSectionUnlocked;
        if (section.GetSectionId() % 4 == 1) {
            unlockable = true;
        }
        gameObject.SetActive(true);
        UpdateBadge();
    }

    void onSectionUnlocked(HeadChefPageController section) {
        if (section.GetSectionId() % 4 == 1) {
            unlockable = false;
        }
        pageState = section.GetPageState();
        section.OnSectionUnlocked -= onSectionUnlocked;
        TrackSlots(section);
        UpdateBadge();
    }

    void TrackSlots(HeadChefPageController section) {
        for (int i = 0; i < section.SlotControllers.Count; i++) {
            TrackSlot(section.SlotControllers[i]);
        }
    }

    /// <summary>
    /// Handlers are removed before being added, so tracking a slot again never doubles them;
    /// totalSlots still grows on each call.
    /// </summary>
    void TrackSlot(SlotController slotController) {
        slotController.OnEmpty -= onEmpty;
        slotController.OnEmpty += onEmpty;
        slotController.OnWorkStarted -= onWorkStarted;
        slotController.OnWorkStarted += onWorkStarted;
        slotController.OnCompleted -= onCompleted;
        slotController.OnCompleted += onCompleted;
        totalSlots++;

        UpdateBadge();
    }

    /// <summary>
    /// Both counters are clamped at zero, because an empty event ends both the work and the
    /// readiness.
    /// </summary>
    void onEmpty(SlotController slotController) {
        if (usedSlots > 0) {
            usedSlots--;
        }
        if (readyProducts > 0) {
            readyProducts--;
        }
        UpdateBadge();
    }
    void onWorkStarted(SlotController slotController) {
        usedSlots++;
        UpdateBadge();
    }
    void onCompleted(SlotController slotController) {
        readyProducts++;
        UpdateBadge();
    }

    /// <summary>
    /// Badge precedence runs as follows. An unlockable section shows "!". No tracked slots shows
    /// the lock and disables the button. Any ready product shows the tick. Any free slot shows "!".
    /// Otherwise the badge is hidden.
    /// </summary>
    void UpdateBadge() {
        badge.gameObject.SetActive(true);
        index.gameObject.SetActive(true);
        lockIcon.gameObject.SetActive(false);
        tabButton.enabled = true;

        if (unlockable) {
            badge.sprite = notificationIcon;
            badgeText.text = "!";
        }
        else if (totalSlots == 0) {
            badge.gameObject.SetActive(false);
            index.gameObject.SetActive(false);
            lockIcon.gameObject.SetActive(true);
            tabButton.enabled = false;
        }
        
        else if (readyProducts > 0) {
            badge.sprite = tickIcon;
            badgeText.text = string.Empty;
        }
        else if (totalSlots - usedSlots > 0) {
            badge.sprite = notificationIcon;
            badgeText.text = "!";
        }
        else {
            badge.gameObject.SetActive(false);
        }
    }

    public void SetActive(bool isActive) {
        if (ActiveTab != null) {
            ActiveTab.background.color = this.tabColor;
        }
        background.color = selectedTabColor;
        ActiveTab = this;
    }

    /// <summary>
    /// For the active tab, each flip event counts down and starts the next flip in the same
    /// direction until none remain, which ends the flip. Other tabs, while nothing is flipping,
    /// select themselves when the page matches: currentPage 4 maps to tab 2.
    /// </summary>
    void PageFlipped() {
        if (ActiveTab == this) {
            numflips--;
            if (numflips > 0) {
                if (flipRightPage) {
                    autoFlip.FlipRightPage();
                }
                else {
                    autoFlip.FlipLeftPage();
                }
            }
            else if (numflips <= 0) {
                isFlipping = false;
            }
        }
        else if (!isFlipping) {
            int newTabId = autoFlip.ControledBook.currentPage / 2;
            
            if (tabId == newTabId) {
                SetActive(this);
            }
        }
    }

    int numflips = 0;
    bool flipRightPage = false;
    /// <summary>
    /// Going from tab 1 to tab 3 sets numflips to 2; one right flip starts here and PageFlipped
    /// starts the second. Clicks are ignored during a flip or on the active tab, and ActiveTab must
    /// already be set.
    /// </summary>
    public void onClick() {
        if (isFlipping || this == ActiveTab) {
            return;
        }
        int activeTabId = ActiveTab.tabId;
        int newTabId = this.tabId;
        if (newTabId > activeTabId) {
            numflips = newTabId - activeTabId;
            autoFlip.FlipRightPage();
            flipRightPage = true;
        }
        else {                     
            numflips = activeTabId - newTabId;
            autoFlip.FlipLeftPage();
            flipRightPage = false;
        }
        isFlipping = true;
        SetActive(true);
    }


}
