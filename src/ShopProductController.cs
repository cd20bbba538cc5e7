/*
 * Holds one shop item's id, localized name, price and unlock cost, and toggles its locked and
 * unlocked views by state. The unlock and purchase paths set the state and then raise stateChanged
 * so listeners can react. A purchase also adds one unit to the deco inventory and dispatches the
 * furniture-bought tutorial event.
 */
using UnityEngine;
using TMPro;

public class ShopProductController : MonoBehaviour {

    public GameObject locked;
    public GameObject unlocked;
    public TMP_Text unlockCost;
    public string ProductName;
    private int productId;
    public int priceAmt; // price of the product
    public int unlockCostAmt;
    public enum ProductState {
        LOCKED,
        UNLOCKED,
        SOLD,
        HIDDEN
    }

    public int ProductID {
        get { return productId; }
    }

    private ProductState _state;

    public ProductState State
    {
        get { return _state; }
    }

    private void Start() {
        Reset();
    }

    public void Reset() {
        locked.SetActive(false);
        unlocked.SetActive(false);
    }

    /// <summary>
    /// SOLD shares the unlocked view, while HIDDEN leaves both views off, the same as Reset.
    /// </summary>
    public void SetState(ProductState state) {
        _state = state;
        locked.SetActive(state == ProductState.LOCKED);
        unlocked.SetActive(state == ProductState.UNLOCKED || state == ProductState.SOLD);
    }

    public void SetProductInfo(int id, string name, int price, Sprite category, GameObject model, int unlockcost) {
        productId = id;
        // The name argument is a text key; the localized text is what gets stored.
        ProductName = TextManager.Instance.GetText(name);
        priceAmt = price;
        unlockCostAmt = unlockcost;
        unlockCost.text = unlockcost.ToString();
    }

    private void UnlockProduct() {
        SetState(ProductState.UNLOCKED);

        if (stateChanged != null) {
            stateChanged(this, ProductState.UNLOCKED);
        }
    }

    private void UnlockFailed() {
        Debug.Log("Need more diamonds!");
    }

    private void DecoPurchased() {
        // The inventory is updated before the state change and event, so listeners already see the
        // item owned.
        DecoInventory.Instance.AddDeco(productId, 1, false);
        SetState(ProductState.SOLD);

        if (stateChanged != null) {
            stateChanged(this, ProductState.SOLD);
        }

        // Dispatch TUTORIAL_EVENT
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.FURNITURE_BOUGHT);
    }

    private void DecoPurchaseFailed(int extraAmountNeeded) {
    }

    public delegate void StateChange(ShopProductController shopproductcontroller, ProductState newstate);
    public event StateChange stateChanged;

    public void onClick() {
    }
}
