/*
 * Shows one guest level's photo card: the photo or a lock, a progress bar with a piece count, a
 * fragment count, and a row of deco widgets. Initialize rejects null data and guests who are not
 * unlocked. It then stores the level data, player data and deco tooltip, loads the photo, fills
 * the progress, rebuilds the decos, and sets state last, which triggers Refresh. Refresh picks the
 * visible elements for the photo state and gives every deco widget a matching DecoWidget state.
 * Select raises OnSelected whatever the state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Grand;

public class GuestBookPhotoProgressWidget : MonoBehaviour
{
    public enum State
    {
        Locked          = 0,
        InProgress      = 1,
        Completed       = 2,
        Max             = 3,
    }

    /// <summary>
    /// Select event handler.
    /// </summary>
    public event Action<GuestBookPhotoProgressWidget> OnSelected = (a) => { };

    [SerializeField]
    private Image m_PhotoImage = null;

    [SerializeField]
    private GameObject m_Lock = null;

    [SerializeField]
    private SlicedProgressBar m_Progress = null;

    [SerializeField]
    private TMPro.TMP_Text m_ProgressText = null;

    [SerializeField]
    private Transform m_DecoTransform = null;

    [SerializeField]
    private TMPro.TMP_Text m_FragmentText = null;

    [SerializeField]
    private GuestBookDecoWidget[] m_DecoWidgetPrefabs = null;

    private State m_State = State.Locked;

    private GuestData m_GuestData = null;

    /// <summary>
    /// The deco widgets are owned by this card, and all of them are destroyed and recreated by
    /// InitializeDecos.
    /// </summary>
    private List<GuestBookDecoWidget> m_DecoWidgets = new List<GuestBookDecoWidget>();

    private GuestBookDecoTooltip m_DecoTooltip = null;

    /// <summary>
    /// Widget State.
    /// </summary> 
    public State state
    {
        get => m_State;
        set
        {
            m_State = value;
            // Every assignment triggers a redraw, even when the value is unchanged.
            Refresh();
        }
    }

    /// <summary>
    /// Guest level static data.
    /// </summary>
    public GuestLevelStaticData guestLevelStaticData
    {
        get;
        private set;
    }

    private void InitializeProgress()
    {
        if(null == m_GuestData || null == m_Progress || null == m_ProgressText)
        {
            return;
        }

        // For example, 3 of 8 pieces shows "3 / 8" and fills 0.375. The cast to float keeps the
        // integer division from truncating to 0.
        var guestPieceCount = m_GuestData.GetPiecesCount();
        var totalPieceCount = guestLevelStaticData.photoPiecesTotalCount;
        m_ProgressText.text = guestPieceCount + " / " + totalPieceCount;

        m_Progress.fillAmount = guestPieceCount / (float)totalPieceCount;
    }

    private void InitializeDecos()
    {
        if(null == guestLevelStaticData || null == m_DecoTransform)
        {
            return;
        }

        // Removes the previous decos so that repeated initialization does not stack duplicates.
        foreach (var widget in m_DecoWidgets)
        {
            Destroy(widget.gameObject);
        }
        m_DecoWidgets.Clear();

        var decoDefinitions = DecoStaticData.GetDecoListForGuestBook(guestLevelStaticData.guest.decoSetId, guestLevelStaticData.level);

        foreach(var decoDefinition in decoDefinitions)
        {
            var frameType = decoDefinition.frameId;

            // frameId is a 1-based index into the prefab array, so frame 1 uses element 0. With
            // three prefabs, frameId 3 uses index 2, while 0 or 4 is logged and skipped.
            if(0 >= frameType || frameType > m_DecoWidgetPrefabs.Length)
            {
                Debug.LogError("Deco widgets prefab is not setup for frame id : " + frameType);
                continue;
            }

            var widget = Instantiate(m_DecoWidgetPrefabs[frameType - 1]);
            widget.transform.SetParent(m_DecoTransform, false);

            // Uses the stored tooltip, which Initialize assigns before calling this method.
            widget.Initialize(decoDefinition, m_DecoTooltip);

            m_DecoWidgets.Add(widget);
        }
    }

    private void InitializePhoto()
    {
        if(null == guestLevelStaticData || null == m_PhotoImage)
        {
            return;
        }

        var photoSprite = Resources.Load<Sprite>(guestLevelStaticData.photoImageName);
        m_PhotoImage.sprite = photoSprite;
    }

    /// <summary>
    /// Initiaize guest photo progress widget.
    /// </summary>
    /// <param name="guestLevelStaticData">Guest level static data.</param>
    /// <param name="state">Widget State</param>
    public void Initialize(GuestLevelStaticData guestLevelStaticData, State state, GuestBookDecoTooltip decoTooltip)
    {
        // Only null data or a locked guest abort. The later asserts just report missing
        // references.
        if (!Grand.Util.Assert.IsNotNull(guestLevelStaticData, "Invalid guest level static data."))
        {
            return;
        }

        var guestId = guestLevelStaticData.guest.guestId;
        if(!GuestData.IsGuestUnlocked(guestId))
        {
            Debug.LogError("Guest is locked.");
            return;
        }

        Grand.Util.Assert.IsNotNull(m_PhotoImage, "Photo image not setup.");
        Grand.Util.Assert.IsNotNull(m_Lock, "Lock not setup.");
        Grand.Util.Assert.IsNotNull(m_Progress, "Progress not setup.");
        Grand.Util.Assert.IsNotNull(m_ProgressText, "Progress text not setup.");
        Grand.Util.Assert.IsNotNull(m_DecoTransform, "Deco transform not setup.");
        Grand.Util.Assert.IsNotNull(m_FragmentText, "Fragment text not setup.");

        // Stored before InitializeDecos runs, because each new deco widget receives it.
        m_DecoTooltip = decoTooltip;

        this.guestLevelStaticData = guestLevelStaticData;
        m_GuestData = GuestData.Get(guestId);

        InitializePhoto();
        InitializeProgress();
        InitializeDecos();

        // Assigned through the property last, so Refresh runs after the photo, progress and decos
        // are ready.
        this.state = state;
    }

    /// <summary>
    /// Toggle photo visibility.
    /// </summary>
    /// <param name="isShow">True if photo visible.</param>
    private void TogglePhoto(bool isShow)
    {
        if(null == m_PhotoImage || null == m_Lock)
        {
            return;
        }

        // The photo's parent and the lock are always set opposite to each other.
        m_PhotoImage.transform.parent.gameObject.SetActive(isShow);        
        m_Lock.SetActive(!isShow);
    }

    private void ToggleProgress(bool isShow)
    {
        if(null == m_Progress)
        {
            return;
        }

        m_Progress.gameObject.SetActive(isShow);
    }

    private void ToggleFragmentCount(bool isShow)
    {
        if(null == m_FragmentText)
        {
            return;
        }

        // The text is updated even when it ends up hidden. The count shows only when the caller
        // asks and the count is above zero.
        if(null == guestLevelStaticData || null == m_GuestData)
        {
            isShow = false;            
        }
        else
        {
            var count = m_GuestData.fragmentInventoryCount;
            m_FragmentText.text = count.ToString();
            isShow = isShow && 0 < count;
        }

        m_FragmentText.transform.parent.gameObject.SetActive(isShow);
    }

    private void ToggleDecos(DecoWidget.State state)
    {
        // Pushes the same state to every deco widget.
        foreach(var decoWidget in m_DecoWidgets)
        {
            decoWidget.state = state;
        }
    }

    private void Refresh()
    {
        switch(m_State)
        {
            // In progress: photo, bar and fragment count show, and the decos stay mysteries.
            // Completed hides the bar and count and unlocks the decos. Locked and unlisted values
            // hide everything and lock the decos.
            case State.InProgress:
                {
                    TogglePhoto(true);
                    ToggleProgress(true);
                    ToggleFragmentCount(true);
                    ToggleDecos(DecoWidget.State.StillMystery);

                    break;
                }
            case State.Completed:
                {
                    TogglePhoto(true);
                    ToggleProgress(false);
                    ToggleFragmentCount(false);
                    ToggleDecos(DecoWidget.State.Unlocked);

                    break;
                }
            case State.Locked:
            default:
                {                    
                    TogglePhoto(false);
                    ToggleProgress(false);
                    ToggleFragmentCount(false);                    
                    ToggleDecos(DecoWidget.State.Locked);

                    break;
                }
        }
    }

    /// <summary>
    /// Select widget and raise event.
    /// </summary>
    public void Select()
    {
        // Raised in every state, including Locked.
        OnSelected(this);
    }
}
