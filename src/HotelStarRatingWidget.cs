/*
 * Shows the hotel's whole-number star rating by activating one matching star object, and opens the
 * hotel progress popup when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class HotelStarRatingWidget : MonoBehaviour {

    private float m_CurrentHotelRating = 0;

    [SerializeField]
    private GameObject[] m_StarObjects = new GameObject[5];

    public void RefreshHotelStarRating()
    {
        m_CurrentHotelRating = ProgressionModel.Instance.currentHotelStarRating;
        SetStars(m_CurrentHotelRating);
    }

    /// <summary>Shows only the star object that matches the current hotel rating.</summary>
    public void SetStars(float value)
    {
        if (m_StarObjects == null) return;
        int starMax = m_StarObjects.Length;//should be 5 total stars

        // The rating read here is m_CurrentHotelRating, set by RefreshHotelStarRating. E.g. 3.7
        // floors to 3, so only index 2 is active; a rating below 1 leaves all star objects
        // inactive.
        int hotelstarRating = Mathf.FloorToInt(m_CurrentHotelRating);

        for (int i = 0; starMax > i; i++)
        {
            m_StarObjects[i].SetActive(i + 1 == hotelstarRating);
        }
    }

    public void OnHotelStarRatingWidgetClicked()
    {
        HotelProgressPopup hpPopUpPrefab = Resources.Load<HotelProgressPopup>("HotelProgressPopup");
        // A missing prefab ends the click with no popup, tutorial event or tracking.
        if (null == hpPopUpPrefab)
        {
            return;
        }

        // Darkened, without the generic close button, and modal.
        HotelProgressPopup popup = PopUpController.Instance.ShowPopup<HotelProgressPopup>(hpPopUpPrefab.gameObject, true, false, true);
        popup.Initialize(ProgressionModel.Instance);

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.HOTEL_PROGRESS_POPUP_OPENED);
        GameTracker.TrackFunnel("TapLevel", 8, "Tap on player level (to access hotel star rating progress)", 14, true);
    }
}
