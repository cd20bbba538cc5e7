/*
 * Specializes room touch handling for decoration items. Initialize limits deco raycasts to four
 * deco layers. CreateDecoController spawns a deco from a Resources prefab.
 * CalculateRaycastWorldOffset keeps a dragged deco at its grab offset according to its placement
 * category. A rotate click on a floor deco runs a coroutine that turns it until it fits or four
 * turns are used, then drops it and redraws the floor grid overlay.
 */
using Grand;
using Lean;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(PaintingManager), typeof(UnlockRoomManager))]
public class RoomDecoTouchManager : RoomTouchManager
{
    private Vector3 m_DecoDragLastWorldPosition = Vector3.zero;
    private bool    m_DecoDragCollides = false;

    public override void Initialize(IRoomController roomController, HotelTouchManager hotelTouchManager)
    {
        base.Initialize(roomController, hotelTouchManager);

        // The four layer masks are combined with OR, so raycasts can hit any of the deco layers.
        m_DecoLayerMask = LayerMask.GetMask("deco_grid")
                        | LayerMask.GetMask("deco_wall")
                        | LayerMask.GetMask("deco_carpet")
                        | LayerMask.GetMask("deco_ceil");
    }

    protected override IDecoController CreateDecoController(DecoStaticData staticData, int roomId)
    {
        DecoController prefab = Resources.Load<DecoController>(staticData.prefabName);

        if (null == prefab)
        {
            Debug.LogWarning("Missing prefab = " + staticData.prefabName);
            // A missing prefab yields null instead of an instance.
            return null;
        }

        DecoController instance = Instantiate<DecoController>(prefab);

        instance.Initialize(new DecoData(0, staticData.typeId, roomId, Vector3.zero, 0));

        return instance;
    }

    protected override Vector3 CalculateRaycastWorldOffset(Ray ray, IRoomController roomController, IDecoController decoController)
    {
        Vector3 offset = Vector3.zero;

        switch (decoController.staticData.placeCategoryId)
        {
            case (byte)DecoStaticData.PlaceCategory.Floor:
            case (byte)DecoStaticData.PlaceCategory.Carpet:
                Vector3 groundIntersection;
                roomController.RaycastFloor(ray, out groundIntersection);
                // The offset keeps the deco's distance from where the ray hits the floor, so a
                // drag does not snap its pivot to the cursor.
                offset = decoController.transform.position - groundIntersection;
                break;
            case (byte)DecoStaticData.PlaceCategory.Ceiling:
                Vector3 ceilIntersection;
                roomController.RaycastCeil(ray, out ceilIntersection);
                offset = decoController.transform.position - ceilIntersection;
                break;
            case (byte)DecoStaticData.PlaceCategory.Wall:
                RaycastHit hit;
                Direction direction;
                roomController.RaycastWall(ray, out hit, out direction);
                // Wall offsets are stored in the deco's local space, so they stay correct relative
                // to the deco's own orientation.
                offset = decoController.transform.InverseTransformVector(decoController.transform.position - hit.point);
                break;
            // Other categories, such as paint, return a zero offset.
            default:
                break;
        }

        return offset;
    }

    IEnumerator TryRotateFloorDecoCoroutine(DecoController decoController)
    {
        RoomController roomController = m_RoomController as RoomController;
        if (null == roomController || null == decoController)
        {
            yield break;
        }

        bool canPlace = false;
        Vector3 gridPoint = roomController.WorldToGridPoint(decoController.transform.position);
        Rect floorRect = new Rect();
        float dropOffset = 0f;
        Vector3 dropWorldPosition = decoController.transform.position;
        // At most four rotations are tried; the loop stops at the first one that fits.
        for (int i = 0; i < 4 && !canPlace; ++i)
        {
            decoController.Rotate();
            // Waits one physics step after each rotation before re-measuring the footprint.
            yield return new WaitForFixedUpdate();
            floorRect = decoController.CalculateStackFloorRect();
            Vector3 validGridPoint = roomController.ConstrainWithinFloorGridBounds(gridPoint, floorRect);
            roomController.CheckDecoFloorStack(decoController, dropWorldPosition, out dropOffset);
            // A rotation fits only if the deco can be placed at the drop position and its
            // footprint needs no shift to stay inside the floor grid.
            canPlace = roomController.CanPlaceDeco(decoController, dropWorldPosition) && validGridPoint.Equals(gridPoint);
        }

        // The stack height from CheckDecoFloorStack becomes the drop height. If no rotation fit,
        // the deco is still dropped after the fourth turn.
        dropWorldPosition.y = dropOffset;
        decoController.Drop(dropWorldPosition, HandleDecoDropComplete, DecoController.DropType.Rotate);

        //Update Grid Overlay
        gridPoint = roomController.WorldToGridPoint(dropWorldPosition);
        // Converts the drop height into grid units: a height of 1.5 with origin y 0.5 and grid
        // width 0.5 gives (1.5 - 0.5) / 0.5 = 2.
        gridPoint.y = (dropOffset - roomController.gridOrigin.y) / roomController.gridWidth;
        // The overlay shows a collision when no rotation fit.
        bool collides = !canPlace;
        roomController.ShowFloorGridOverlay(gridPoint, floorRect, collides, false);
    }

    protected override void HandleDecoPlacement_OnClickRotate(IDecoController targetController)
    {
        DecoController decoController = targetController as DecoController;
        if (null == decoController)
        {
            return;
        }

        DecoStaticData.PlaceCategory placeCategory = (DecoStaticData.PlaceCategory)decoController.staticData.placeCategoryId;
        // Any category whose numeric value is not 0 returns here, so the switch below only ever
        // receives value 0.
        if (placeCategory != 0)
        {
            return;
        }

        switch (placeCategory)
        {
            case DecoStaticData.PlaceCategory.Floor:
                {
                    StartCoroutine(TryRotateFloorDecoCoroutine(decoController));
                }
                break;
            case DecoStaticData.PlaceCategory.Wall:
            case DecoStaticData.PlaceCategory.Ceiling:
            case DecoStaticData.PlaceCategory.Paint:
            case DecoStaticData.PlaceCategory.Carpet:
            default:
                // Categories without a rotate step finish the drop at once.
                HandleDecoDropComplete();
                break;
        }
    }

    void OnDrawGizmos()
    {
    }
}
