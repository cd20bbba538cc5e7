/*
 * Drives a half-circle bonus progress bar for one guest. UpdateDetails lays out separators for the
 * next level's bonus count and sets the fill from orders served since the last bonus. An animated
 * SetFill locks touch and HUD and tweens the bar; on a full bar it floats a chest to openPosition
 * and opens a mystery box whose close grants the rewards, restores the HUD and raises
 * OnSequenceCompleted. While the attached UIElementSlider is shown and a checkout timer has
 * started, Update writes the remaining hours and minutes each frame. fillCount, numSegments and
 * guestId are shared by these steps, so SetSegments must run before SetFill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Grand.Extensions;

public class BonusRewardController : MonoBehaviour
{
	[SerializeField] private GameObject separatorPrefab;
	[SerializeField] private GameObject segmentParent;
	[SerializeField] private Image fillBar;
	[SerializeField] private UIElementSlider slider;
	[SerializeField] private TMP_Text countdownText;
	[SerializeField] private TMP_Text orderCounter;
	[SerializeField] private Image guestImage;
	[SerializeField] private GameObject ChestImage;
	[SerializeField] private GameObject floatingChestImage;
    [SerializeField] private RectTransform openPosition;
    [SerializeField] private MysteryBoxController mysteryBoxController;
    private MysteryBox mysteryBox;

	/// <summary>
	/// Raised when a bonus sequence ends, either from onHide with an unfilled bar or after the
	/// mystery box closes; the empty delegate lets it be invoked with no subscribers.
	/// </summary>
	public event Action OnSequenceCompleted = delegate { };


	/// <summary>
	/// Separator instances made by SetSegments, kept so the next call can destroy them before
	/// laying out a new count.
	/// </summary>
	private List<GameObject> separators = new List<GameObject>();


	/// <summary>
	/// Guest set by UpdateDetails; used to look up the checkout timer and as the id of the photo
	/// fragment reward.
	/// </summary>
	private int guestId;


	/// <summary>
	/// Segment count from the last SetSegments; it is both the denominator of the fill ratio and
	/// the full-bar target.
	/// </summary>
	private int numSegments;


	/// <summary>
	/// Filled segments from the last SetFill; a value equal to numSegments means the bonus is
	/// earned.
	/// </summary>
	private int fillCount;


	/// <summary>
	/// Gates the countdown in Update; onShow sets it only when a started checkout timer exists, and
	/// onHide clears it.
	/// </summary>
	private bool visible;

	/// <summary>
	/// Hooks show and hide from a UIElementSlider on this GameObject, if there is one; without it,
	/// visible never turns true and the countdown never runs.
	/// </summary>
	private void Start()
	{
		UIElementSlider component = GetComponent<UIElementSlider>();
		if (component != null)
		{
			component.onHide += new Action(onHide);
			component.onShow += new Action(onShow);
		}
	}

	private void onHide()
	{
		visible = false;
		// FillComplete hides the static chest when the bar fills, so it is shown again here.
		ChestImage.SetActive(true);

		// With an unfilled bar nothing else ends the sequence, so hiding restores the HUD and
		// raises completion; a full bar leaves both to EndMysterBoxSequence when the box closes.
		if (fillCount != numSegments)
		{
			EnableUIElements();
			OnSequenceCompleted();	
		}
	}

	private void onShow()
	{
		PersistentTimer checkOutTimer = GuestRoom.CheckOutTimerForGuest(guestId);
		if (checkOutTimer == null || !checkOutTimer.Started)
		{
			// With no started timer a dash is shown and visible stays false, so Update never
			// overwrites it.
			countdownText.text = "-";
		}
		else
		{
			visible = true;
		}
	}

	public void UpdateDetails(int _guestId)
	{
		GuestData gd = GuestData.Get(_guestId);
		GuestStaticData gsd = GuestStaticData.Get(_guestId);
		// Segments come from the next level's data, e.g. a guest at level 2 uses level 3's
		// bonusCount.
		GuestLevelStaticData levelData = gsd.GetLevelData(gd.level + 1);

		// SetSegments must come before SetFill, which divides by numSegments; the counter text
		// reads both values.
		SetSegments(levelData.bonusCount);
		SetFill(gd.orderServedSinceLastBonus);
		UpdateCounterText();

		guestImage.sprite = Resources.Load<Sprite>(gsd.iconName);
		// Assigned last; onShow and Update read this id to find the checkout timer.
		guestId = _guestId;
	}

	public void SetFill(int fill, bool animated = false, bool autohide = false)
	{
		// Overfilling is only logged; the ratio above 1 and the new fillCount are still applied.
		if (fill > numSegments)
		{
			Debug.LogError("fill <= numSegments failed " + fill + "  " + numSegments);
		}

		// E.g. fill 3 with 5 segments gives 0.6.
		float fillRatio = (float)fill/numSegments;
		if (animated)
		{
			// Touch and HUD stay locked until EnableUIElements runs from onHide or
			// EndMysterBoxSequence.
			DisableUIElements();
			// One-second tween on fillAmount; FillComplete then runs with the autohide flag.
			DOTween.To(()=> fillBar.fillAmount, x=> fillBar.fillAmount = x, fillRatio, 1).OnComplete(()=>FillComplete(autohide));
		}
		else
		{
			fillBar.fillAmount = fillRatio;
		}


		// Assigned at once, before the tween ends, so FillComplete sees the new count.
		fillCount = fill;
	}

	private void FillComplete(bool hide = false)
	{
		UpdateCounterText();
		// Full bar: swap the static chest for the floating copy, slide it to openPosition over 0.5
		// s, then start the box and hide the copy.
		if (fillCount == numSegments)
		{
			ChestImage.SetActive(false);
			var chestImageRectTransform = floatingChestImage.GetComponent<RectTransform>();
			floatingChestImage.SetActive(true);

			chestImageRectTransform.DOAnchorPos(openPosition.anchoredPosition, 0.5f).OnComplete(()=>{
				BeginMysteryBoxSequence();
				floatingChestImage.SetActive(false);
			});
		}

		// Passes the negation of hide, so autohide makes the first argument false.
		slider.Show(!hide, true);
	}

	private void UpdateCounterText()
	{
		orderCounter.text = fillCount+"/"+numSegments;
	}

	public void SetSegments(int count)
	{
		if (separators.Count > 0)
		{
			separators.ForEach(delegate(GameObject x)
			{
				UnityEngine.Object.DestroyObject(x);
			});
			separators.Clear();
		}
		// count - 1 separators split 180 degrees evenly: count 4 gives 45, 90 and 135 degrees, and
		// count 1 makes none.
		float separatorAngle = 180f / count;
		for (int i = 1; i < count; i++)
		{
			GameObject gameObject = Instantiate(separatorPrefab);
			gameObject.transform.SetParent(segmentParent.transform);
			// Local position and scale are reset after parenting, then each separator swings about
			// the parent's centre by its angle.
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.RotateAround(segmentParent.transform.position, Vector3.back, separatorAngle * i);
			separators.Add(gameObject);
		}
		numSegments = count;
	}

	private void Update()
	{
		if (!visible)
		{
			return;
		}
		PersistentTimer persistentTimer = GuestRoom.CheckOutTimerForGuest(guestId);
		if (persistentTimer == null)
		{
			return;
		}
		if (null == countdownText)
		{
			return;
		}
		// Here isRunning is checked, while onShow checks Started; a stopped timer shows a dash.
		if (!persistentTimer.isRunning)
		{
			countdownText.text = "-";
		}
		else
		{
			countdownText.text = persistentTimer.Hours+"h "+persistentTimer.Minutes+"m ";
		}
	}

	private void DisableUIElements()
	{
		// Blocks hotel gestures, hides resource icons and switches the HUD to mystery box mode;
		// EnableUIElements reverses each step.
		HotelTouchManager.Instance.ignoreGestures = true;
		ResourceIconsManager.Instance.gameObject.SetActive(false);
		HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.MYSTERY_BOX);
	}

	private void EnableUIElements()
	{
		HotelTouchManager.Instance.ignoreGestures = false;
		ResourceIconsManager.Instance.gameObject.SetActive(true);
		HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
		// Also tells the tutorial system the bonus reward is done, so every re-enable dispatches
		// this event.
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.BONUS_REWARD_COMPLETED);
	}

	public void BeginMysteryBoxSequence()
    {
        if( null == mysteryBoxController )
        {
            Debug.LogWarning( "Missing controller." );
            return;
        }

        SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.ORDER_FILLED);

	    HotelTouchManager.Instance.TransitionHotelView();

		// Open the box
	    var level = ProgressionModel.Instance.currentHotelLevel;
		// Hotel levels below 3 get one premium currency reward; from level 3 up the box holds
		// premium currency, a photo fragment for this guest and friend currency.
		if (level < 3)
		{
	        mysteryBox = MysteryBox.WithRewardType(MysteryBox.RewardType.Currency, (int)MysteryBox.CurrencyType.PremiumCurrency);
            mysteryBoxController.OpenSingleReward(mysteryBox);
		}
		else
		{
	        mysteryBox = MysteryBox.WithRewardType(MysteryBox.RewardType.Currency, (int)MysteryBox.CurrencyType.PremiumCurrency)
                .AddRewardType(MysteryBox.RewardType.PhotoFragment, guestId)
                .AddRewardType(MysteryBox.RewardType.Currency, (int)MysteryBox.CurrencyType.FriendCurrency);
            mysteryBoxController.OpenMultipleRewards(mysteryBox);
		}

        // Listen for close
        mysteryBoxController.OnClose -= EndMysterBoxSequence;
        mysteryBoxController.OnClose += EndMysterBoxSequence;

        SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.MYSTERY_BOX_OPEN);
        SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.MYSTERY_BOX_BUTTON);

	    DisableUIElements();
    }

    private void SpawnCurrencyCollectionFX(MysteryBox.CurrencyType type, int amount)
    {
        // Zero or negative amounts are skipped.
        if (0 >= amount) return;

	    switch (type)
	    {
	        case MysteryBox.CurrencyType.PremiumCurrency:
                // Premium currency animates from screen centre and is credited with BonusReward as
                // its source; friend currency is credited with no effect.
                RewardCollectionEffect.Instance.AnimateCollectingPremiumCurrency(amount, Vector3.zero.NormalizedScreenPoint(0.5f, 0.5f));
	            Currency.Instance.AddPremium(amount, Currency.GemSourceType.BonusReward, true);
	            break;
	        case MysteryBox.CurrencyType.FriendCurrency:
	            Currency.Instance.AddSocialCurrency(amount);
	            break;
	        default:
	            break;
	    }
    }

    private void SpawnRewardCollectionFX()
    {
        if (null == this.mysteryBox)
        {
            return;
        }

        // Rewards are read from the stored box; currency and photo fragment entries are granted,
        // and other types are ignored.
        var rewards = this.mysteryBox.GetMultipleRewards();
        var rewardsSize = rewards.Length;
        for (int i = 0; rewardsSize > i; ++i)
        {
            switch (rewards[i].type)
            {
                case MysteryBox.RewardType.Currency:
                    this.SpawnCurrencyCollectionFX((MysteryBox.CurrencyType)rewards[i].typeId, rewards[i].amount);
                    break;
                case MysteryBox.RewardType.PhotoFragment:
                    // For fragments, typeId is the guest id taken from guestId when the box was
                    // built; a missing guest skips the grant.
                    var gd = GuestData.Get(rewards[i].typeId);
                    if (null == gd)
                    {
                        break;
                    }

                    gd.AddFragmentInventory(rewards[i].amount);
                    break;
            }
        }
    }

	private void EndMysterBoxSequence()
    {
        // Runs on mystery box close; the handler stays subscribed and relies on the removal in
        // BeginMysteryBoxSequence to avoid duplicates.
        SpawnRewardCollectionFX();
        EnableUIElements();

		GameTracker.TrackBonusRewardCollect(ProgressionModel.Instance.currentLevel, guestId, numSegments, Currency.Instance.PremiumCurrency);

        OnSequenceCompleted();
    }
}
