/*
 * Shows a building permit for one floor from 2 to 5, lighting the star objects for the floors
 * above the first and loading that floor's localized text. Closing first records a funnel exit for
 * the active popup and then asks PopUpController to dismiss it.
 */
using UnityEngine;
using TMPro;

public class BuildingPermitPopup : MonoBehaviour
{
	[SerializeField]
	private TMP_Text permitText;
	[SerializeField]
	private GameObject[] star;
	public void SetFloor(int floor)
	{
		if( floor > 5 || floor < 2 )
		{
			Debug.LogError("BuildingPermitPopup.SetFloor should only be called with values of 2 - 5");
			return;
		}

		for( int i =0; i< star.Length;i++)
		{
			// Stars with an index below floor - 1 are lit, so floor 3 activates star[0] and
			// star[1] and hides the rest.
			star[i].SetActive(i<floor-1);
		}
		permitText.text = TextManager.Instance.GetText("popup-building_permit_floor_"+floor);
	}

	public void ClosePopup()
	{
        GameObject canvasPopup = PopUpController.Instance.ActivePopup;
        if (canvasPopup != null)
        {
            // Instantiated objects carry a "(Clone)" suffix, and it is removed so the tracked name
            // matches the popup's base name.
            string popupName = canvasPopup.name.Replace("(Clone)", string.Empty);
            GameTracker.TrackFunnel(popupName, FunnelType.Popup, "Exit the " + popupName, 32,true);
		}
        
		PopUpController.Instance.DismissPopup();
	}


}
