/*
 * Shows how full the product inventory is as a fill bar and plays a scale bump on an icon.
 * Initialize subscribes to inventory changes and level-ups, and both recompute the bar from the
 * current item total and cap. ShowProductsInventoryPanel opens the inventory window through
 * PopUpController.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class ProductsInventoryBalancePanel : MonoBehaviour 
{
    public Transform bumpTransform;
    public Image fillBar;

    private Tweener m_Tweener;

    public bool updatingPanel = true;
	
    public void Initialize()
    {
        Inventory.Instance.OnUpdate += OnInventoryUpdate; 
        // Level-ups also redraw the bar, since UpdateView reads the cap fresh; updatingPanel gates
        // only inventory events.
        ProgressionModel.Instance.OnLevelUpdate += LevelUp;

        UpdateView();
    }

    void LevelUp(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
    {
        UpdateView();
    }

    void OnInventoryUpdate()
    {
        if (!updatingPanel)
            return;

        UpdateView();
    }

    void UpdateView()
    {
        float total = Inventory.Instance.GetTotalNumberOfItems();
        int cap = Inventory.Instance.GetCurrentInventoryCap();
        // Float division, e.g. 30 items with a cap of 40 fill 0.75 of the bar.
        float fill = total / cap;

        fillBar.fillAmount = fill;
    }

	void Update () 
    {	
	}

    public void ShowProductsInventoryPanel(GameObject inventoryWindowPrefab)
    {
        // Darkened, without the generic close button, and modal; the window is then given
        // Inventory.Instance.
        GameObject go = PopUpController.Instance.ShowPopup(inventoryWindowPrefab, true, false, false, true);

        InventoryWindow iw = go.GetComponent<InventoryWindow>();
        iw.Initialize(Inventory.Instance);
    }

    public void BumpQty(int amount)
    {
        // Finishing the previous bump returns the icon to full scale before localScale is read
        // below.
        if (m_Tweener != null)
        {
            m_Tweener.Complete();
            m_Tweener.Kill();
            m_Tweener = null;
        }

        bumpTransform.DOComplete();

        var rt = bumpTransform.localScale;
        bumpTransform.localScale = Vector3.zero;
        // Scales from zero back to the stored scale over 0.5 seconds with an elastic ease;
        // Goto(.05f, true) jumps 0.05 seconds in and keeps playing.
        m_Tweener = bumpTransform.DOScale(rt, .5f).SetEase(Ease.OutElastic, 1f);
        m_Tweener.Goto(.05f, true);

        UpdateView();
    }
}
