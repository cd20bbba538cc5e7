/*
 * Shows one mill slot: the item in progress, the ready item and its effect, a drag prompt, and one
 * object group for each unlock state. Refresh turns on the group whose array position equals the
 * numeric value of unlockState and hides the whole slot for Max, Invalid or any other state.
 * OnEnterState switches between the working image with its progress bar, the ready image, and the
 * empty prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MillSlotController : SlotController
{
	[SerializeField]
	private Image m_ItemImage;
	[SerializeField]
	private Image m_ItemReadyImage;
	[SerializeField]
	private GameObject m_ItemReadyFx;
	[SerializeField]
	private TMP_Text m_DragHereText;
	
	[SerializeField]
	private GameObject[] m_UnlockStateGroups = new GameObject[3];

	/// <summary>
	/// Disabling the text component here works apart from the object toggles below, so the prompt
	/// shows only while both are on.
	/// </summary>
	private void OnDisable()
	{
		m_DragHereText.enabled = false;
	}

	private void OnEnable()
	{
		m_DragHereText.enabled = true;
	}

	public override void Initialize(ISlot slot, ResourceIconsManager collectIconsManager, UnlockState unlockState)
	{
		base.Initialize(slot, collectIconsManager, unlockState);
	}

	public void SetItemImageWithProductTypeId(int productTypeId, float opacity = 1.0f)
	{
		m_ItemImage.sprite = (Sprite)GameConfig.Instance.products[productTypeId]["icon"];
		m_ItemImage.color = m_ItemImage.color.WithAlpha(opacity);
	}
	
	public void SetItemImageEnabled(bool value)
	{
		m_ItemImage.gameObject.SetActive(value);
		// The item image and the drag prompt are always shown opposite to each other.
		m_DragHereText.gameObject.SetActive(!value);
	}
	
	public void SetItemReadyImageWithProductTypeId(int productTypeId, float opacity = 1.0f)
	{
		if(null != m_ItemReadyImage) {
			m_ItemReadyImage.sprite = (Sprite)GameConfig.Instance.products[productTypeId]["icon"];
			m_ItemReadyImage.color = m_ItemImage.color.WithAlpha(opacity);
		}
	}
	
	public void SetItemReadyImageEnabled(bool value)
	{
		if(null != m_ItemReadyImage) {
			m_ItemReadyImage.gameObject.SetActive(value);
		}
		
		if(null != m_ItemReadyFx) {
			m_ItemReadyFx.SetActive(value);
		}
		
		m_DragHereText.gameObject.SetActive(!value);
	}
	
	public override void Refresh()
	{
		base.Refresh();
	
		var index = (int)unlockState;
		var count = m_UnlockStateGroups.Length;
		for(int i = 0; i < count; i++) {
			// Null entries are skipped, so a state that has no group simply hides the others.
			if(null == m_UnlockStateGroups[i]) {
				continue;
			}

			var match = (index == i);
			m_UnlockStateGroups[i].gameObject.SetActive(match);
		}
		
		// invalid slot, hide it
		switch(unlockState) {
		case UnlockState.Unlocked:
		case UnlockState.LockedByLevel:
		case UnlockState.CanUpgrade:
			gameObject.SetActive(true);
			break;
			
		case UnlockState.Max:
		case UnlockState.Invalid:
		default:
			// Deactivating the object also runs OnDisable, which turns off the prompt text.
			gameObject.SetActive(false);
			break;
		}
	}

	protected override void OnEnterState(State state)
	{
		base.OnEnterState(state);

		switch(state) {
		// reset item images
		case State.Empty:
			progressController.Show(false);
			SetItemImageEnabled(false);
			SetItemReadyImageEnabled(false);
			break;

		case State.Completed:
			progressController.Show(false);
			// When productData is null, the progress bar is hidden but the images keep their
			// previous state.
			if(null != slot.productData) {
				SetItemReadyImageWithProductTypeId(slot.productData.ProductId, 1.0f);
				// Order matters: hiding the item image turns the prompt on, and enabling the ready
				// image then turns it off again.
				SetItemImageEnabled(false);
				SetItemReadyImageEnabled(true);
			}
			break;
			
		case State.Working:
			// same progress data, set normal progress data
			if(null != slot.productData) {
				SetItemImageWithProductTypeId(slot.productData.ProductId, 1.0f);
				SetItemImageEnabled(true);
				progressController.Show(true);
			}
			break;
		
		default:
			// For any other state only the item image is hidden; the progress bar and ready image
			// are left unchanged.
			SetItemImageEnabled(false);
			Debug.LogWarning("Invalid state = " + state);
			break;
		}
	}
}
