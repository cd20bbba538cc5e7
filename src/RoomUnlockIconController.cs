/*
 * Shows an unlock icon over a room once the player's level reaches the room's unlock level while
 * the room is still locked. It listens to level updates and to static room unlockable and unlocked
 * events, and re-evaluates visibility on each. The icon image is created from Resources the first
 * time it is needed, and the component then hands itself to the icons manager, which positions the
 * icon through the IconCanvasElement methods. Initialize supplies the icons manager and
 * progression model; before it runs, only the room events are subscribed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnlockRoomManager))]
public class RoomUnlockIconController : MonoBehaviour, IconCanvasElement {
    [SerializeField]
    Transform m_IconAnchorTransform = null;

    Image m_IconImage = null;
    UnlockRoomManager m_UnlockRoomManager = null;
    ResourceIconsManager m_IconsManager = null;
    ProgressionModel m_ProgressionModel = null;

    public RoomUnlockIconController() {
    }

    void OnEnable() {
        RegisterEventHandlers();
    }

    void OnDisable() {
        UnregisterEventHandlers();
    }

    void RegisterEventHandlers() {
        // Unregistering first avoids duplicate subscriptions, since both OnEnable and Initialize
        // call this. The level handler is attached only once a progression model has been
        // supplied.
        UnregisterEventHandlers();

        if (null != m_ProgressionModel) {
            m_ProgressionModel.OnLevelUpdate += HandleOnLevelUpdateDelegate;
        }

        UnlockRoomManager.OnRoomUnlockable += HandleRoomUnlockable;
        UnlockRoomManager.OnRoomUnlocked += HandleRoomUnlocked;
    }

    void UnregisterEventHandlers() {
        if (null != m_ProgressionModel) {
            m_ProgressionModel.OnLevelUpdate -= HandleOnLevelUpdateDelegate;
        }

        UnlockRoomManager.OnRoomUnlockable -= HandleRoomUnlockable;
        UnlockRoomManager.OnRoomUnlocked -= HandleRoomUnlocked;
    }

    public void Initialize(ResourceIconsManager iconsManager, ProgressionModel progressionModel) {
        m_UnlockRoomManager = GetComponent<UnlockRoomManager>();
        m_IconsManager = iconsManager;
        m_ProgressionModel = progressionModel;

        RegisterEventHandlers();
        Refresh();
    }

    public void Refresh() {
        var shouldShow = ShouldShowUnlockIcon();

        // The icon is instantiated only the first time it should show, and later calls just toggle
        // it. If the resource is missing, the method returns before toggling anything, including
        // the anchor.
        if (null == m_IconImage && shouldShow) {
            var iconPrefab = Resources.Load<Image>("GuestRoomUnlockIcon");
            if (null == iconPrefab) {
                return;
            }

            m_IconImage = Instantiate(iconPrefab);

            if (null == m_IconsManager) {
                Debug.Log("m_IconsManager is null, due to lack of proper, initialization flow");
            }
            else {
                m_IconsManager.AddElement(this);
            }
        }

        if (m_IconImage) {
            m_IconImage.gameObject.SetActive(shouldShow);
        }

        if (m_IconAnchorTransform) {
            m_IconAnchorTransform.gameObject.SetActive(shouldShow);
        }
    }

    bool ShouldShowUnlockIcon() {
        if (null == m_UnlockRoomManager) {
            return false;
        }

        // Rooms that are inactive in the hierarchy never show the icon. Example: unlockLevel 5 at
        // current level 5 shows it while the room is locked, and hides it once the room is
        // unlocked.
        if (!gameObject.activeInHierarchy) {
            return false;
        }

        var unlockLevel = m_UnlockRoomManager.unlockLevel;
        bool show = unlockLevel <= m_ProgressionModel.currentLevel;
        show &= m_UnlockRoomManager.locked;
        return show;
    }

    void HandleOnLevelUpdateDelegate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency) {
        Refresh();
    }

    public Vector3 GetAnchorPosition() {
        if (null == m_IconAnchorTransform) {
            return Vector3.zero;
        }

        return m_IconAnchorTransform.position;
    }

    /// <summary>
    /// Returns null until Refresh has instantiated the icon.
    /// </summary>
    public Transform GetTransform() {
        if (null == m_IconImage) {
            return null;
        }

        return m_IconImage.transform;
    }

    public float GetScaleMultiplier() {
        if (null == m_IconAnchorTransform) {
            return 1.0f;
        }

        // Only the anchor's x scale is used; with no anchor set, the multiplier is 1.
        return m_IconAnchorTransform.localScale.x;
    }

    void HandleRoomUnlockable(UnlockRoomManager target) {
        Refresh();
    }

    void HandleRoomUnlocked(UnlockRoomManager target) {
        Refresh();
    }
}
