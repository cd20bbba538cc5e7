/*
 * Switches the HUD between screen-specific layouts by turning groups of GameObjects on and off.
 * Initialize fills a per-mode table of objects and a lookup from ElementType flags to objects,
 * then initializes the child panels. It must run before modes are set, because until then the
 * table rows are null and a mode change shows or hides nothing. Each SetHUDElementsVisibilityMode
 * call first reactivates the ALL_VISIBLE row, then deactivates the chosen mode's row and raises
 * VisibilityChanged. Objects tagged HIDDEN_TAG stay inactive through every mode change, which is
 * how SetElementsHiddenMask suppresses them, and the build mills menu's toggle event drives the
 * BUILD_MILLS mode together with camera and touch-manager switches.
 */
using UnityEngine;
using System.Linq;

public class HUDElementsVisibilityManager : MonoBehaviour 
{
    /// <summary>Bitmasks for <see cref="HUDElementsVisibilityManager"/> elements types.</summary>
    [System.Flags]
    public enum ElementType
    {
        /// <summary>
        /// Each member is one distinct bit, so members combine with | into a mask, e.g. Currency |
        /// Hint = 1 | 512 = 513.
        /// </summary>
        Currency = 1 << 0,
        Progression = 1 << 1,
        Inventory = 1 << 2,
        Friends = 1 << 3,
        GuestBook = 1 << 4,
        Telegram = 1 << 5,
        StayDuration = 1 << 6,
        Overview = 1 << 7,
        BuildMills = 1 << 8,
        Hint = 1 << 9,
        Camera = 1 << 10,
        PremiumCurrency = 1 << 11
    }

    /// <summary>
    /// Values 0 to 10 are row indexes into m_ElementsTable.
    /// </summary>
    public enum VisibilityMode
    {
        ORDER_BOARD = 0,
        SHOP = 1,
        DECO_ROOM = 2,
        KITCHEN = 3,
        ROOM_SELECTION = 4,
        ALL_VISIBLE = 5,
        NONE_VISIBLE = 6,
        MYSTERY_BOX = 7,
        OVERVIEW = 8,
        VIEW_NPC_HOTEL = 9,
        BUILD_MILLS = 10,
        /// <summary>
        /// Max follows BUILD_MILLS and so equals 11, the row count of m_ElementsTable; Invalid is
        /// fixed at 255, outside the table, and is the mode before any mode has been set.
        /// </summary>
        Max, Invalid = 255
    }

    public Canvas m_Canvas = null;

    public Canvas globalCanvas { get { return m_Canvas; } }

    public GameObject currencyPanel;
    public GameObject premiumCurrencyPanel;
    public GameObject progressionPanel;
    public GameObject friendsButton;
    public GameObject guestBookButton;
    public GameObject overviewButton;
    public GameObject inventoryButton;
    public GameObject telegramButton;
    public GameObject overviewPanel;
    public GameObject buildMillsButton;
    public GameObject tutorialBackdrop;
    public GameObject hintButton;
    public GameObject cameraButton;
    public GameObject settingsButton;
    public BuildMillsMenuWidget buildMillsMenu;
    public MillsNavigationWidget millsNavigation;
    public HotelStarSlidingPanel hotelStarSlidingPanel;

    /// <summary>
    /// Set in Awake and cleared by StaticClean; if several managers wake, the last one replaces the
    /// earlier ones.
    /// </summary>
    public static HUDElementsVisibilityManager Instance;
    public bool overrideControl;

    /// <summary>
    /// Event that tells other objects that the HUD elements visibility changed.
    /// </summary>
    public event System.Action<VisibilityMode> VisibilityChanged = ( a ) => { };
    /// <summary>
    /// Starts as Invalid and is changed only by SetHUDElementsVisibilityMode; Reset does not touch
    /// it.
    /// </summary>
    private VisibilityMode m_CurrentMode = VisibilityMode.Invalid;

    /// <summary>
    /// SetElementHidden writes this onto an object's tag and SetVisible checks for it; Unity
    /// requires the tag to exist in the project's tag list before it can be assigned.
    /// </summary>
    public static readonly string HIDDEN_TAG = "hud_hidden";

    [StaticClean]
    public static void StaticClean()
    {
        // Clears the reference set in Awake.
        Instance = null;
    }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Called once set up, inits the element to show/hide for each mode.
    /// </summary>
	private void InitializeElementsTable()
    {
        // The lookup holds seven flags; GuestBook, Telegram, StayDuration, Overview and Camera
        // have no entry, so SetElementHidden ignores them.
        m_ElementLookup[ElementType.Currency] = currencyPanel;
        m_ElementLookup[ElementType.PremiumCurrency] = premiumCurrencyPanel;
        m_ElementLookup[ElementType.Progression] = progressionPanel;
        m_ElementLookup[ElementType.Inventory] = inventoryButton;
        m_ElementLookup[ElementType.Friends] = friendsButton;
        m_ElementLookup[ElementType.BuildMills] = buildMillsButton;
        m_ElementLookup[ElementType.Hint] = hintButton;

        // Every row except ALL_VISIBLE lists the objects its mode hides; objects not listed keep
        // the state Reset just gave them. overviewButton, guestBookButton, telegramButton,
        // cameraButton and tutorialBackdrop appear in no row, so mode changes never toggle them.
        m_ElementsTable[(int)VisibilityMode.ORDER_BOARD] = new GameObject[] {            
            progressionPanel,
            friendsButton,
            overviewPanel,
            buildMillsButton,
            hintButton,
            settingsButton
        };
        m_ElementsTable[(int)VisibilityMode.SHOP] = new GameObject[] {
            progressionPanel,
            friendsButton,
            overviewPanel,
            inventoryButton,
            buildMillsButton,
            hintButton,
            settingsButton
        };
        m_ElementsTable[(int)VisibilityMode.DECO_ROOM] = new GameObject[] {
            progressionPanel,
            friendsButton,
            overviewPanel,
            inventoryButton,
            buildMillsButton,
            hintButton,
            settingsButton
        };
        m_ElementsTable[(int)VisibilityMode.KITCHEN] = new GameObject[] {
            progressionPanel,
            friendsButton,
            overviewPanel,
            buildMillsButton,
            hintButton,
            settingsButton
        };
        m_ElementsTable[(int)VisibilityMode.ROOM_SELECTION] = new GameObject[] {
            currencyPanel,
            premiumCurrencyPanel,
            progressionPanel,
            friendsButton,
            overviewPanel,
            buildMillsButton,
            hintButton,
            settingsButton
        };
        // Reset activates exactly this row; overviewPanel and hintButton are not in it, so Reset
        // leaves them in whatever state they already had.
        m_ElementsTable[(int)VisibilityMode.ALL_VISIBLE] = new GameObject[] {
            currencyPanel,
            premiumCurrencyPanel,
            inventoryButton,
            progressionPanel,
            friendsButton,
            buildMillsButton,
            settingsButton
        };
        // Hides everything in the ALL_VISIBLE row plus overviewPanel, but hintButton is not listed
        // and keeps its current state.
        m_ElementsTable[(int)VisibilityMode.NONE_VISIBLE] = new GameObject[] {
            currencyPanel,
            premiumCurrencyPanel,
            inventoryButton,
            progressionPanel,
            friendsButton,
            overviewPanel,
            buildMillsButton,
            settingsButton
        };
        m_ElementsTable[(int)VisibilityMode.MYSTERY_BOX] = new GameObject[] {
            friendsButton,
            overviewPanel,
            buildMillsButton,
            hintButton,
            settingsButton
        };
        m_ElementsTable[(int)VisibilityMode.OVERVIEW] = new GameObject[] {
            currencyPanel,
            premiumCurrencyPanel,
            inventoryButton,
            progressionPanel,
            friendsButton,
            buildMillsButton,
            hintButton,
            settingsButton
        };
        m_ElementsTable[(int)VisibilityMode.VIEW_NPC_HOTEL] = new GameObject[] {
            currencyPanel,
            premiumCurrencyPanel,
            friendsButton,
            buildMillsButton,
            hintButton,
            settingsButton            
        };
        m_ElementsTable[(int)VisibilityMode.BUILD_MILLS] = new GameObject[] {
            progressionPanel,
            friendsButton,
            buildMillsButton,
            inventoryButton,
            hintButton,
            settingsButton
        };
    }

    /// <summary>
    /// Sized Max (11); each row stays null until InitializeElementsTable assigns it, and SetVisible
    /// returns early on a null row.
    /// </summary>
    private GameObject [][] m_ElementsTable = new GameObject [(int)VisibilityMode.Max][];

    void OnDestroy()
    {
    }

    /// <summary>
    /// Maps a single ElementType flag to its object for SetElementHidden and SetElementsHiddenMask.
    /// </summary>
    private System.Collections.Generic.Dictionary<ElementType, GameObject> m_ElementLookup = new System.Collections.Generic.Dictionary<ElementType, GameObject>();

	/// <summary>
	/// The table must be filled before Reset, because Reset reads the ALL_VISIBLE row. Each panel
	/// initializer runs only when its object and component exist, except millsNavigation and
	/// hotelStarSlidingPanel, which are called directly and so must be assigned.
	/// </summary>
	public void Initialize(HotelBasementManager basementManager, Camera worldCamera, HotelTouchManager hotelTouchManager)
    {
        InitializeElementsTable();
        Reset();

        if(progressionPanel)
        {
            ProgressionPanel pPanel = progressionPanel.GetComponent<ProgressionPanel>();
            if(pPanel)
                pPanel.Initialize();            
        }        

        if (guestBookButton)
        {
            GuestBookButtonManager gbBtnMgr = guestBookButton.GetComponentInChildren<GuestBookButtonManager>();
            if (gbBtnMgr)
                gbBtnMgr.Initialize();
        }

        // The CurrencyPanel is looked up on this object and its parents, so one must exist there.
        if(currencyPanel)
            currencyPanel.GetComponentInParent<CurrencyPanel>().Initialize();

        if (inventoryButton)
        {
            ProductsInventoryBalancePanel pboard = inventoryButton.GetComponent<ProductsInventoryBalancePanel>();
            if(pboard)
                pboard.Initialize();
        }

        // With a null basementManager this does nothing, the anchor stays null, and later build
        // menu toggles only log a warning.
        InitializeBuildMillsMenu(basementManager, worldCamera);
        if (buildMillsButton)
        {
            var hudBmb = buildMillsButton.GetComponent<HUDBuildMillsButton>();
            if (hudBmb)
                hudBmb.Initialize();
        }

        millsNavigation.Initialize(basementManager, this, hotelTouchManager);

        hotelStarSlidingPanel.Initialize();
    }

    const string BASEMENT_CAMERA_ANCHOR_TAG = "basement_camera_anchor";

    private void InitializeBuildMillsMenu(HotelBasementManager basementManager, Camera worldCamera)
    {
        if (null == basementManager)
            return;

        if (buildMillsMenu)
        {
            buildMillsMenu.Initialize(basementManager, worldCamera);
            // Removing before adding keeps exactly one handler attached even if Initialize runs
            // more than once.
            buildMillsMenu.OnToggleShow -= HandleBuildMenuToggleShow;
            buildMillsMenu.OnToggleShow += HandleBuildMenuToggleShow;

            // The anchor is captured only when buildMillsMenu exists; HandleBuildMenuToggleShow
            // checks it before doing anything.
            basementCameraAnchorTransform = basementManager.cameraAnchorTransform;
        }
    }

    private Transform basementCameraAnchorTransform = null;

    /// <summary>
    /// Zoom passed to PanCameraToTarget: the first when the build menu opens, the second when it
    /// closes.
    /// </summary>
    public float buildZoomInLevel = 0.6f;
    public float buildZoomOutLevel = 0.25f;

    /// <summary>
    /// Sets the visibility mode to none visible.
    /// </summary>
    public void HideAll()
    {
        SetHUDElementsVisibilityMode(VisibilityMode.NONE_VISIBLE);
    }

    public VisibilityMode GetHUDElementsVisibilityMode()
    {
        return m_CurrentMode;
    }

    /// <summary>
	/// Sets the HUD elements visibility mode. 
	/// </summary>
	/// <param name="mode">Mode.</param>
	public void SetHUDElementsVisibilityMode(VisibilityMode mode)
    {
        if(m_ElementsTable == null)
        {
            Debug.LogWarning("HUD elements table not initialized.");
            return;
        }

        // Reset reactivates the ALL_VISIBLE row and raises VisibilityChanged(ALL_VISIBLE), so
        // listeners receive two events per call: ALL_VISIBLE, then the requested mode.
        Reset();

        // The modulo keeps the index inside the 11 rows; e.g. Invalid gives 255 % 11 = 2 and reads
        // DECO_ROOM's row, but the default branch never applies it.
        int index = ((int)mode)%(int)VisibilityMode.Max;
        GameObject [] elements = m_ElementsTable[index];

        switch(mode)
        {
            // Every case except ALL_VISIBLE deactivates its row; ALL_VISIBLE activates the same
            // row Reset already activated.
            case VisibilityMode.ORDER_BOARD:
            {
                SetVisible(false, elements);
                break;
            }
            case VisibilityMode.SHOP:
            {
                SetVisible(false, elements);
                break;
            }
            case VisibilityMode.DECO_ROOM:
            {
                SetVisible(false, elements);
                break;
            }
            case VisibilityMode.ROOM_SELECTION:
            {
                SetVisible(false, elements);
                break;
            }
            case VisibilityMode.KITCHEN:
            {
                SetVisible(false, elements);
                break;
            }
            case VisibilityMode.ALL_VISIBLE:
            {
                SetVisible(true, elements);
                break;
            }
            case VisibilityMode.NONE_VISIBLE:
            {
                SetVisible(false, elements);
                break;
            }
            case VisibilityMode.MYSTERY_BOX:
            {
                SetVisible(false, elements);
                break;
            }
            case VisibilityMode.OVERVIEW:
            {
                SetVisible(false, elements);
                break;
            }
            case VisibilityMode.VIEW_NPC_HOTEL:
            {
                SetVisible(false, elements);
                break;
            }
            case VisibilityMode.BUILD_MILLS:
                {
                    SetVisible(false, elements);
                    break;
                }
            default:
            {
                // An unknown mode leaves only the Reset result, yet it is still stored and
                // announced below.
                Debug.LogWarning("Invalid mode = " + mode);
                break;
            }
        }

        m_CurrentMode = mode;
        VisibilityChanged(mode);
    }

    /// <summary>
    ///Resets the element visibility.
    /// </summary>
    void Reset()
    {
        SetVisible(true, m_ElementsTable[(int)VisibilityMode.ALL_VISIBLE]);
        VisibilityChanged(VisibilityMode.ALL_VISIBLE);
    }

	private void SetVisible(bool visible, params GameObject [] elements)
	{
        if(elements == null)
            return;

		for(int i = 0, count = elements.Length; count > i; i++)
		{
            // A tagged object is forced inactive even when visible is true; untagged objects
            // follow visible.
            if (elements[i].CompareTag(HIDDEN_TAG))
                elements[i].SetActive(false);
            else
                elements[i].SetActive(visible);
		}
	}

    /// <summary>
    /// Hides all HUD elements matched by the provided mask <c>ElementType</c>.
    /// </summary>
    /// <param name="mask"><c>ElementType</c> used to set all flags of the elements that have to be hidden.</param>
	public void SetElementsHiddenMask(ElementType mask)
    {
        // Each mapped element is set from the mask, hidden if its bit is set and unhidden
        // otherwise, so a new mask replaces earlier hides. E.g. 513 hides currency and hint and
        // clears the tag on the other five.
        ElementType[] elements = m_ElementLookup.Keys.ToArray();

        for(int i = 0; elements.Length > i; i++)
        {
            bool val = 0 != ((int)elements[i] & (int)mask);
            SetElementHidden(elements[i], val);
        }
    }

    /// <summary>
    /// Hides HUD element by tagging it with a <c>HIDDEN_TAG</c> tag.
    /// </summary>
    /// <param name="type"><c>ElementType</c> of the HUD element to have to be hidden.</param>
    /// <param name="value">Set to true to hide the element, false otherwise.</param>
	public void SetElementHidden(ElementType type, bool value)
    {
        GameObject element = null;

        if(!m_ElementLookup.TryGetValue(type, out element) || null == element)
            return;

        // Hiding deactivates at once, while unhiding only clears the tag, so the object reappears
        // at the next Reset or mode change that activates it.
        if (value)
        {
            element.tag = HIDDEN_TAG;
            element.SetActive(false);
        }
        else
        {
            element.tag = "Untagged";
        }
    }

    /// <summary>
    /// Compares against the config value btn_overview_unlock_lv, taken as 0 when absent, in which
    /// case every level of 0 or more qualifies.
    /// </summary>
    bool ShouldShowOverviewButton(int level)
    {
        return level >= CollectionExtensions.Extensions.GetAs<string, object, int>(GameConfig.Instance.settings, "btn_overview_unlock_lv", 0);
    }

    public void ShowBuildMillsMenu()
    {
        if (null == buildMillsMenu)
        {
            Debug.LogWarning("Missing build mills menu.");
            return;
        }

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.BUILD_MILL_BUTTON_CLICKED);
        buildMillsMenu.ToggleShow(false);        
    }

    private void HandleBuildMenuToggleShow()
    {
        if(null == basementCameraAnchorTransform)
        {
            Debug.LogWarning("Missing basement anchor.");
            return;
        }

        BuildMillsTouchManager tm = buildMillsMenu.GetComponent<BuildMillsTouchManager>();
        if(null == tm)
        {
            Debug.LogWarning("Missing touch manager.");
            return;
        }

        // On open the HUD switches to BUILD_MILLS, touch input goes to the menu's touch manager,
        // and the camera pans to the basement anchor at the zoom-in level. The view mode is then
        // set to BUILD_BASEMENT and the close-gesture handler is attached once.
        if (buildMillsMenu.show)
        {
            SetHUDElementsVisibilityMode(VisibilityMode.BUILD_MILLS);
            HotelTouchManager.Instance.SwitchToTouchManager(tm.gameObject);
            HotelTouchManager.Instance.PanCameraToTarget(basementCameraAnchorTransform,
                                            true, buildZoomInLevel, false,
                                            HotelTouchManager.ViewMode.HOTEL);

            HotelTouchManager.Instance.CurrentViewMode = HotelTouchManager.ViewMode.BUILD_BASEMENT;
            tm.OnCloseGesture -= HandleBuildMillsTouchManager_OnCloseGesture;
            tm.OnCloseGesture += HandleBuildMillsTouchManager_OnCloseGesture;
        }
        else
        {
            // Closing uses Reset rather than a mode change, so GetHUDElementsVisibilityMode still
            // returns BUILD_MILLS afterwards.
            Reset();
            HotelTouchManager.Instance.PanCameraToTarget(basementCameraAnchorTransform,
                                            true, buildZoomOutLevel, true,
                                            HotelTouchManager.ViewMode.HOTEL);

            tm.OnCloseGesture -= HandleBuildMillsTouchManager_OnCloseGesture;

            if (buildMillsButton)
            {
                HUDBuildMillsButton hudBmb = buildMillsButton.GetComponent<HUDBuildMillsButton>();
                if (hudBmb)
                    hudBmb.Refresh();
            }
        }
    }
    
    private void HandleBuildMillsTouchManager_OnCloseGesture(BuildMillsTouchManager obj)
    {
        if (null == buildMillsMenu)
        {
            Debug.LogWarning("Missing build mills menu.");
            return;
        }

        // If Close returns false the handler stays attached, so the next close gesture tries
        // again.
        if (!buildMillsMenu.Close())
            return;

        obj.OnCloseGesture -= HandleBuildMillsTouchManager_OnCloseGesture;
    }
}
