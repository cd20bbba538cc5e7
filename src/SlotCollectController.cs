/*
 * Shows one collectible product as a tappable icon and hands it to the product's own collect
 * routine. A press starts a collection gesture through HotelTouchManager, so moving onto further
 * icons collects them too. Setting the product subscribes to its collected event, which clears the
 * icon wherever the collection came from. Clearing hides the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SlotCollectController : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerEnterHandler, IPointerClickHandler {

    [SerializeField]
    private Image m_ItemImage;

    [SerializeField]
    private Transform m_WorldAnchorTransform;

    private Refinement m_Product;

    public Transform worldAnchorTransform {
        get { return m_WorldAnchorTransform; }
    }

    // ItemImage transform
    public Transform itemImageTransform {
        get {
            if (null == m_ItemImage) {
                return null;
            }
            return m_ItemImage.transform;
        }
    }

    /// <summary>
    /// Assigning a product sets its icon from config and shows the object; remove-then-add keeps
    /// one handler per product.
    /// </summary>
    public Refinement product {
        get { return m_Product; }
        private set {
            m_Product = value;
            if (m_Product != null) {
                m_Product.onCollected -= HandleProduct_onCollected;
                m_Product.onCollected += HandleProduct_onCollected;
                m_ItemImage.sprite = (Sprite)GameConfig.Instance.products[m_Product.ProductId]["icon"];
                gameObject.SetActive(true);
            }
            else {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unsubscribes before clearing, because clearing only hides the object and leaves the
    /// product's handler in place.
    /// </summary>
    void HandleProduct_onCollected(Refinement order) {
        m_Product.onCollected -= HandleProduct_onCollected;

        product = null;
    }

    public bool isEmpty {
        get {
            return null == product;
        }
    }

    public void Initialize(Refinement product, Transform worldAnchorTransform) {
        this.product = product;
        m_WorldAnchorTransform = worldAnchorTransform;
    }

    public void OnPointerClick(PointerEventData evt) {
        if (!CanCollect()) {
            return;
        }
        Collect();
    }

    /// <summary>
    /// Click and pointer-up check CanCollect first, so they give up without the inventory-full
    /// message; down and enter call Collect directly.
    /// </summary>
    public void OnPointerUp(PointerEventData evt) {
        if ( !CanCollect()) {
            return;
        }
        Collect();
    }

    public void OnPointerDown(PointerEventData evt) {
        HotelTouchManager.collectionActive = true;
        Collect();
    }

    public void OnPointerEnter(PointerEventData evt) {
        if (HotelTouchManager.collectionActive) {
            Collect();
        }
    }

    private bool CanCollect() {
        if (product == null) {
            return false;
        }
        if (!Inventory.Instance.HasEmptySlot(product.Quantity)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// With a world anchor, the product collects from the anchor position at the icon's local
    /// scale. Afterwards the product is cleared, which hides the object.
    /// </summary>
    public void Collect() {
        if (!CanCollect()) {
            FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-inventory_full"), 100f, 2f);
            return;
        }

        if (m_WorldAnchorTransform) {        
            product.collect(m_WorldAnchorTransform.position, itemImageTransform.localScale);
        } else {
            product.collect();
        }
        product = null;
    }
}
