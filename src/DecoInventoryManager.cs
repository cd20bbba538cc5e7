/*
 * Keeps a DecoInventory in step with guest progress. Initialize stores the inventory and
 * subscribes to GuestData.OnGuestLevelUp. On each level-up the handler looks up the guest's deco
 * set and unlocks every deco in that set whose unlock level is at or below the guest's new level.
 * OnDestroy drops the subscription.
 */
using System.Linq;

using UnityEngine;

/// <summary>
/// Handles writing data to the DecoInventory model.
/// </summary>
public class DecoInventoryManager : MonoBehaviour
{
    // === PRIVATE === //
    private DecoInventory m_DecoInventory;

    private void OnDestroy()
    {
        GuestData.OnGuestLevelUp -= this.HandleGuestData_OnGuestLevelUp;
    }

    public void Initialize(DecoInventory decoInventory)
    {
        m_DecoInventory = decoInventory;

        // Removing before adding stops repeated Initialize calls from registering the handler
        // twice.
        GuestData.OnGuestLevelUp -= this.HandleGuestData_OnGuestLevelUp;
        GuestData.OnGuestLevelUp += this.HandleGuestData_OnGuestLevelUp;
    }

    private void HandleGuestData_OnGuestLevelUp(GuestData guestData)
    {
        if (m_DecoInventory == null)
        {
            Debug.LogWarning("Deco inventory not initialized.");
            return;
        }

        GuestStaticData staticGuestData = GuestStaticData.Get(guestData.guestId);
        if (staticGuestData == null)
        {
            return;
        }

        var decoSetId = staticGuestData.decoSetId;
        var guestLevel = guestData.level;

        var allDecoItems = DecoStaticData.GetAll();
        // Example: a set-5 guest reaching level 3 yields every set-5 item with unlockGuestLevel 1
        // to 3, so items unlocked at lower levels are passed again.
        var unlockedDecoTypeIds = allDecoItems.Where(x => decoSetId == x.setId && x.unlockGuestLevel <= guestLevel).Select(x => x.typeId);

        m_DecoInventory.UnlockGuestDecoRange(unlockedDecoTypeIds);
    }

    [Button]
    private void TestGuestLevelUp()
    {
        // Keeps the inspector button from touching runtime guest data in edit mode.
        if (!Application.isPlaying)
        {
            return;
        }

        int guestId = 1;
        GuestData.Get(guestId).LevelUp();
    }
}
