/*
 * Shows a check-in or cleaning icon over guest rooms. The static helpers find rooms through
 * GuestRoom and switch the icon on or off for each room that has this component. The icon image is
 * created lazily on the first Show and registered with ResourceIconsManager. That manager then
 * places it using the IconCanvasElement methods: the anchor position, the icon transform and a
 * scale taken from the anchor.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomIconController : MonoBehaviour, IconCanvasElement {

    [SerializeField]
    Sprite checkInIcon;

    [SerializeField]
    Sprite cleaningIcon;

    [SerializeField]
    Transform m_IconAnchorTransform;

    UnityEngine.UI.Image m_IconImage;

    static public void ShowSuitableCheckIns(int starRating)
    {
        // Rooms without this component are skipped without a log, unlike in HideAll.
        List<IRoomController> rooms = GuestRoom.RoomsMatchingStarRequirements(starRating);

        Debug.Log("Found "+rooms.Count+" rooms >= "+starRating+" stars");
        foreach(IRoomController room in rooms)
        {
            RoomIconController checkInIconController = room.roomTransform.GetComponent<RoomIconController>();
            if(checkInIconController == null)
            {
                continue;
            }
            checkInIconController.ShowCheckInIcon();
        }
    }

    static public void HideAll()
    {
        List<IRoomController> rooms = GuestRoom.RoomsMatchingStarRequirements(0 /* all */);
        foreach (IRoomController room in rooms)
        {
            RoomIconController emoteController = room.roomTransform.GetComponent<RoomIconController>();
            if(emoteController == null)
            {
                Debug.Log(room.roomTransform.gameObject.name + " does not have a roomcheckiniconcontroller");
                continue;
            }
            emoteController.Show(false);
        }
    }

    void Start () {
        
    }

    public void ShowCheckInIcon()
    {
        Show(true);
        // Show runs first so that the image exists before its sprite is set.
        m_IconImage.sprite = checkInIcon;
    }

    public void ShowCleaningIcon()
    {
        Show(true);
        m_IconImage.sprite = cleaningIcon;
    }

    public void Show(bool show)
    {
        // The icon image is instantiated once per controller; later calls only toggle the image
        // that already exists.
        if(m_IconImage == null)
        {
            var iconImagePrefab = Resources.Load<UnityEngine.UI.Image>("GuestRoomCheckInIcon");
            if(null == iconImagePrefab)
            {
                Debug.LogError("GuestRoomCheckInIcon prefab not found");
                return;
            }

            m_IconImage = Object.Instantiate<UnityEngine.UI.Image>(iconImagePrefab);

            if(ResourceIconsManager.Instance == null)
            {
                Debug.Log ("ResourceIconsManager.Instance is null. Fallback to delayed invoke");

                // AddToIconCanvas is invoked by name through Invoke, so renaming that method
                // breaks this delayed registration. The retry happens once, after one second, and
                // is not repeated.
                Invoke("AddToIconCanvas", 1f /* seconds */);
            }
            else
            {
                ResourceIconsManager.Instance.AddElement(this);
            }
        }

        if(m_IconImage)
        {
            m_IconImage.gameObject.SetActive(show);
        }

        // The anchor object is toggled together with the image, so both show and hide as one.
        if(m_IconAnchorTransform)
        {
            m_IconAnchorTransform.gameObject.SetActive(show);
        }
    }

    private void AddToIconCanvas()
    {
        ResourceIconsManager.Instance.AddElement(this);

    }

    #region IconCanvasElement implementation

    public Vector3 GetAnchorPosition()
    {
        return m_IconAnchorTransform.position;
    }
    public Transform GetTransform()
    {
        // Returns null until Show has created the image.
        if(null == m_IconImage)
        {
            return null;
        }

        return m_IconImage.transform;
    }
    public float GetScaleMultiplier()
    {
        // Without an anchor, the scale defaults to 1; otherwise only the anchor's x scale is used.
        if(null == m_IconAnchorTransform)
        {
            return 1f;
        }

        return m_IconAnchorTransform.localScale.x;
    }

    #endregion
}
