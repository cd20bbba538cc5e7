/*
 * Drives one slot of a cook station where each slot has its own chef. On entering Empty, Working
 * or Completed, it switches the chef sprite, bounce animation and busy particle, and shows the
 * product icon taken from the product config. Unlike the queued chef slot, a completed product
 * keeps its icon visible, and the same sprite also goes onto ReadyImage. Refresh shows the
 * unlock-state group that matches the slot's unlock state, hides the slot for Max or Invalid, and
 * shows the chef only once the slot is Unlocked. SetChefSprites supplies the art that these state
 * changes swap in.
 */
using UnityEngine;
using UnityEngine.UI;

using Com.Zenmetor.Minigames;

using CollectionExtensions;

public class CookSlotController : SlotController {
	[SerializeField]
	MillBounceManager m_BounceAnimator = null;

	[SerializeField]
	Image m_ChefImage = null;
	Sprite m_ActiveSprite = null;
	Sprite m_InactiveSprite = null;
	[SerializeField]
	Transform m_ParticleAnchorTransform = null;
	GameObject m_BusyParticlePrefab = null;
	GameObject m_BusyParticleInstance = null;

	[SerializeField]
	Image m_ItemImage = null;
	[SerializeField]
	Image m_DragHereImage = null;
	[SerializeField]
	GameObject m_ChefObject = null;

	[SerializeField]
	GameObject[] m_UnlockStateGroups = new GameObject[3];

	public void SetChefSprites(Sprite activeSprite, Sprite inactiveSprite, GameObject busyParticlePrefab) {
		if (m_ChefImage) {
			m_ChefImage.sprite = inactiveSprite;
		}

		m_ActiveSprite = activeSprite;
		m_InactiveSprite = inactiveSprite;
		m_BusyParticlePrefab = busyParticlePrefab;
	}

	void DestroyBusyParticle() {
		if (null == m_BusyParticleInstance) {
			return;
		}

		Destroy(m_BusyParticleInstance);
		// Clearing the reference lets later calls see that no instance is alive.
		m_BusyParticleInstance = null;
	}

	void CreateBusyParticle() {
		if (null == m_BusyParticlePrefab || null == m_ParticleAnchorTransform) {
			return;
		}

		DestroyBusyParticle();

		m_BusyParticleInstance = Instantiate(m_BusyParticlePrefab);
		m_BusyParticleInstance.transform.SetParent(m_ParticleAnchorTransform, false);
		// Local position and scale are copied from the prefab so the particle keeps the prefab's
		// offset and size relative to the anchor.
		m_BusyParticleInstance.transform.localPosition = m_BusyParticlePrefab.transform.localPosition;
		m_BusyParticleInstance.transform.localScale = m_BusyParticlePrefab.transform.localScale;
		m_BusyParticleInstance.GetComponentInChildren<ParticleSystem>().Play();
	}

	public void SetItemImageWithProductTypeId(int productTypeId, float opacity = 1.0f) {
		var readyImage = ReadyImage;
		var sprite = (Sprite)GameConfig.Instance.products[productTypeId]["icon"];
		m_ItemImage.sprite = sprite;
		readyImage.sprite = sprite;
		// Opacity applies only to the slot's item image, for example 0.5 for a drag preview;
		// ReadyImage keeps its own colour.
		m_ItemImage.color = m_ItemImage.color.WithAlpha(opacity);
	}

	public void SetItemImageEnabled(bool value) {
		m_ItemImage.gameObject.SetActive(value);
		m_DragHereImage.gameObject.SetActive(!value);
	}

	public void SetChefOutlineMaterial(Material material) {
		if (null == m_ChefImage) {
			return;
		}

		m_ChefImage.material = material;
	}

	protected override void OnEnterState(State state) {
		base.OnEnterState(state);

		switch(state) {
			case State.Empty:
				if (m_BounceAnimator) {
					m_BounceAnimator.SetStateReady();
				}
				if (m_ChefImage) {
					m_ChefImage.sprite = m_InactiveSprite;
				}
				DestroyBusyParticle();
				progressController.Show(false);
				SetItemImageEnabled(false);
				break;

			case State.Completed:
				if (m_BounceAnimator) {
					m_BounceAnimator.SetStateDone();
				}
				if (m_ChefImage) {
					m_ChefImage.sprite = m_InactiveSprite;
				}
				DestroyBusyParticle();
				progressController.Show(false);

				// The product icon stays on at full opacity, so the finished item remains visible
				// in the Completed state.
				if (slot.productData != null) {
					SetItemImageWithProductTypeId(slot.productData.ProductId);
					SetItemImageEnabled(true);
				}
				break;

			case State.Working:
				if (m_BounceAnimator) {
					m_BounceAnimator.SetStateWorking();
				}
				if (m_ChefImage) {
					m_ChefImage.sprite = m_ActiveSprite;
				}
				CreateBusyParticle();

				// The item icon and progress display need product data, but the chef animation and
				// particle above start regardless.
				if (slot.productData != null) {
					SetItemImageWithProductTypeId(slot.productData.ProductId);
					SetItemImageEnabled(true);
					progressController.Show(true);
				}
				break;

			default:
				SetItemImageEnabled(false);
				Debug.LogWarning("Invalid state = " + state);
				break;
		}
	}

	public override void Refresh() {
		base.Refresh();

		var unlockStateIndex = (int)unlockState;
		for (int unlockIndex = m_UnlockStateGroups.Length, index = 0; unlockIndex > index; ++index) {
			if (null == m_UnlockStateGroups[index]) {
				continue;
			}

			// The group index matches the UnlockState integer; for example, with a state value of
			// 1 only group 1 is active.
			var show = unlockStateIndex == index;
			m_UnlockStateGroups[index].gameObject.SetActive(show);
		}

		switch (unlockState) {
		case UnlockState.Unlocked:
		case UnlockState.LockedByLevel:
		case UnlockState.CanUpgrade:
			gameObject.SetActive(true);
			break;
		case UnlockState.Max:
		case UnlockState.Invalid:
		default:
			gameObject.SetActive(false);
			break;
		}

		// The chef is hidden for LockedByLevel and CanUpgrade, so a slot that is visible but
		// locked shows no chef.
		if (m_ChefObject) {
			bool show = (SlotController.UnlockState.Unlocked == unlockState);
			m_ChefObject.gameObject.SetActive(show);
		}
	}
}
