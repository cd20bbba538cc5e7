using System.Collections.Generic;
using System.Linq;
using CollectionExtensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for a view containing two menus:
/// 1. A menu with product(s)
/// 2. A menu with slots
/// </summary>
public class SerialMillViewController : MillViewController {
    [SerializeField]
    private Transform m_RootTransform;

    /// <summary>
    /// View items for the product menu.
    /// </summary>
    [SerializeField]
    private SlotMenuItem[] m_SlotMenuItems;

    /// <summary>
    /// Reference to view that the recipe tooltip uses.
    /// </summary>
    [SerializeField]
    private ProductTooltip m_RecipeTooltip;

    /// <summary>
    /// Reference to view that the unlock tooltip uses.
    /// </summary>
    [SerializeField]
    private ProductTooltip m_UnlockTooltip;

    /// <summary>
    /// Background image for locked menu slot.
    /// </summary>
    [SerializeField]
    private Sprite m_LockedMenuSlotImage;

    /// <summary>
    /// Background image for unlocked menu slot.
    /// </summary>
    [SerializeField]
    private Sprite m_UnlockedMenuSlotImage;

    [SerializeField]
    private CloseButton m_CloseButton;

    [SerializeField]
    private SoundManager.SoundEvent m_OpenSfx = SoundManager.SoundEvent.COOKS_SELECTED;

    /// <summary>
    /// Unsubscribed on disable so a hidden view does not refresh on level up.
    /// </summary>
    private void OnDisable()
    {
	    ProgressionModel.Instance.OnLevelUpdate-=HandleLevelUp;
    }

    private void OnEnable()
    {
	    // Removing before adding keeps a single subscription even if OnEnable runs again without a
	    // matching OnDisable.
	    ProgressionModel.Instance.OnLevelUpdate-=HandleLevelUp;
	    ProgressionModel.Instance.OnLevelUpdate+=HandleLevelUp;
    }
    
    /// <summary>
    /// Removing before adding keeps a single close handler if this runs more than once; the view
    /// starts hidden.
    /// </summary>
    protected override void InitializeInternal() {
        m_CloseButton.closeClicked -= HandleClose;
        m_CloseButton.closeClicked += HandleClose;
        Show(false);
    }

    /// <summary>
    /// Called when level up - update products
    /// </summary>
    private void HandleLevelUp(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
    { 
	    // Refreshes only while the menu is open; opening it calls Refresh anyway.
	    if (m_RootTransform && m_RootTransform.gameObject.activeSelf)
	    { 
		    Refresh();
	    }
    }

    public override void Show(bool value) {
        if (null == m_RootTransform) {
            return;
        }

        // Show/hide main container
        m_RootTransform.gameObject.SetActive(value);
            
        // Refresh runs only when showing, so hiding leaves the menu items as they were.
        if (value) {
            Refresh();

            SoundManager.DispatchSoundEvent(m_OpenSfx);
        }
    }

    public override void Refresh() {
        RefreshProductMenu();
    }

    /// <summary>
    /// Only the two known tooltips are told to end their hold; a tooltip added later must be
    /// stopped here too.
    /// </summary>
    private void HandleClose() {
        // Tell tooltip to end hold
        // Note - We should notify tooltip instances to stop current action
        //  but so far there are only two, so we're doing it manually.
        if (m_RecipeTooltip) {
            m_RecipeTooltip.StopHold();
        }

        if (m_UnlockTooltip) {
            m_UnlockTooltip.StopHold();
        }
        
    }

    public void RefreshProductMenu() {
        // Get all recipes that this mill has
        var millConfig = GameConfig.Instance.mills_serial[typeId];
        var recipeIds = new List<int>();
        
        // Reads config keys "product1" to "product12"; a key with value 0 or no value is skipped,
        // so gaps in the config close up in the list.
        for(int i = 0; 12 > i; ++i) {
            int recipeId = millConfig.GetAs(string.Format("product{0}", i + 1), 0);
            if (0 != recipeId) {
                recipeIds.Add(recipeId);
            }
        }
        
        // From recipe ids, get ids of unlocked and then initialize views for them.
        var unlockedPoducts = ProgressionModel.Instance.GetUnlockedPoducts(recipeIds.ToArray());
        var unlockedProductIds = unlockedPoducts.Select(p => p.GetAs("id", 0)).ToArray();
        int numUnlockedProducts = unlockedProductIds.Length;
        
        // Update slot menu item count
        int numSlotMenuItems = m_SlotMenuItems.Length;
        // Items are filled in order with unlocked products; for example 3 unlocked products and 8
        // items gives items 0 to 2 shown as unlocked and items 3 to 7 shown as locked.
        for (int i = 0; numSlotMenuItems > i; ++i) {
            // Unlocked 
            if (numUnlockedProducts > i) {
                m_SlotMenuItems[i].gameObject.transform.parent.gameObject.SetActive(true);
                m_SlotMenuItems[i].gameObject.SetActive(true);
                m_SlotMenuItems[i].Initialize(unlockedProductIds[i], m_RecipeTooltip, true, false);
                SetMenuBackgroundLocked(m_SlotMenuItems[i], false);
            }
            // Not unlocked
            else {
	            // Containers of the first six items stay visible with a locked background even
	            // when empty; containers from the seventh item on are hidden.
	            if (i > 5)
	            {
		            m_SlotMenuItems[i].gameObject.transform.parent.gameObject.SetActive(false);
	            }
	            
                m_SlotMenuItems[i].gameObject.SetActive(false);
                SetMenuBackgroundLocked(m_SlotMenuItems[i], true);
            }
        }

        // See if there are any locked products left to show. if yes show that too.
        Dictionary<string, object> nextLockedProduct = ProgressionModel.Instance.GetNextLockedProduct(UnlockRoomManager.RoomType.SERIAL_MILL, typeId);
        // The next locked product takes the first item after the unlocked ones, and only when
        // there is room; with 3 unlocked products it goes into item 3.
        if (null != nextLockedProduct && numSlotMenuItems >= (numUnlockedProducts + 1)) {
	        m_SlotMenuItems[numUnlockedProducts].gameObject.transform.parent.gameObject.SetActive(true);
	        m_SlotMenuItems[numUnlockedProducts].gameObject.SetActive(true);
	        m_SlotMenuItems[numUnlockedProducts].Initialize(nextLockedProduct.GetAs("id", 0), m_UnlockTooltip, false, false);
	        // This item gets the unlocked background even though its product is locked; the unlock
	        // tooltip is what marks it as locked.
	        SetMenuBackgroundLocked(m_SlotMenuItems[numUnlockedProducts], false);
        }


    }
    
    /// <summary>
    /// For given menu item, set menu background to locked or unlocked.
    /// </summary>
    /// <param name="item">Target slot view item.</param>
    /// <param name="locked">If true, set locked, otherwise unlocked.</param>
    private void SetMenuBackgroundLocked(SlotMenuItem item, bool locked) {
        // The background Image is expected on the item's parent; if it is not there, GetComponent
        // returns null and the next line throws.
        GameObject container = item.transform.parent.gameObject;
        container.GetComponent<Image>().sprite = locked ? m_LockedMenuSlotImage : m_UnlockedMenuSlotImage;
    }

    private void PlayOpenSfx()
    {
	    SoundManager.DispatchSoundEvent(m_OpenSfx);
    }
}
