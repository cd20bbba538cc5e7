/*
 * Plays reward pickup animations in which copies of an icon burst out from a start point and then
 * fly into a HUD target. Each public Animate method picks the sprite, destination, bump callback,
 * sound and batch size, then calls AnimateSet, which spawns the copies and tweens them in two
 * phases, OnComplete and then OnComplete2. A RewardCollectionInfo shared by one call's copies
 * counts those still in flight. Each arrival bumps the target by step and plays the sound; the
 * last arrival turns updatingPanel back on for all three panels and runs completeCallback.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;

public class RewardCollectionEffect : MonoBehaviour
{
	/// <summary>
	/// Loaded from Resources in Start; all of these stay null until then.
	/// </summary>
	Sprite softCurrency1Icon;
	Sprite xpIcon;
	Sprite hardCurrencyIcon;
    Sprite hotelStarIcon;

	public Transform hudSoftCurrency1IconTransform;
	public Transform hudSoftCurrency2IconTransform;
	public Transform hudPremiumCurrencyIconTransform;
	public Transform hudXpIconTransform;
    public Transform productsInventoryPanelTransform;
    public Transform hudHotelStarRatingTransform;

	public CurrencyPanel currencyPanel;
	public ProgressionPanel progressionPanel;
    public ProductsInventoryBalancePanel productsInventoryBalancePanel;
    public HotelStarSlidingPanel hotelStarSlidingPanel;

    // gameobject that hosts this script doesn't need to reference itself, can use this static instance directly
    public static RewardCollectionEffect Instance;

    const SoundManager.SoundEvent coinCollectionSound = SoundManager.SoundEvent.COIN_COLLECTED;
    const SoundManager.SoundEvent xpCollectionSound = SoundManager.SoundEvent.XP_COLLECTED;
    const SoundManager.SoundEvent productionCollectionSound = SoundManager.SoundEvent.PRODUCTION_COLLECTED;

	[StaticClean()]
	public static void StaticClean()
	{
		Instance = null;
	}

	/// <summary>
	/// A second instance that starts before StaticClean has cleared Instance throws, so only one
	/// can be live; Instance is null for callers that run before this Start.
	/// </summary>
	void Start () 
    {
        if( null != Instance )
        {
            throw new UnityException();
        }

        Instance = this;

		softCurrency1Icon = Resources.Load<Sprite>( "icon-coin" );
		xpIcon = Resources.Load<Sprite>( "icon-xp" );
		hardCurrencyIcon = Resources.Load<Sprite>( "icon-diamond" );
        hotelStarIcon = Resources.Load<Sprite>( "icon-rating_star_small-01" );

	}

    public void AnimateCollectingProduct(int productId, int quantity, Vector3 startPosition, Vector3 scale )
	{
		productsInventoryBalancePanel.updatingPanel = false;
        // Looks up the product's icon entry in GameConfig by id; the as cast yields null when the
        // entry is not a Sprite. Only scale.x is used, as a uniform scale.
        Sprite productIcon = GameConfig.Instance.products[ productId ]["icon"] as Sprite;
        SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.PRODUCT_TAPPED);
        AnimateSet( quantity, productIcon, 4, productsInventoryPanelTransform, productsInventoryBalancePanel.BumpQty, 20, startPosition, scale.x, productionCollectionSound);
	}

	/// <summary>
	/// Flies soft currency 1 and hard currency from this object's own position; hard currency
	/// spawns one icon per unit, up to the cap.
	/// </summary>
	void OnLevelUpdate( int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency )
	{
        var startPosition = this.transform.position;
        currencyPanel.updatingPanel = false;
        AnimateSet(rewardSoft1Currency, softCurrency1Icon, 4, hudSoftCurrency1IconTransform, currencyPanel.BumpSoftCurrency1, 20, startPosition, 0.5f, coinCollectionSound );
        AnimateSet(rewardHardCurrency, hardCurrencyIcon, 1, hudPremiumCurrencyIconTransform, currencyPanel.BumpPremiumCurrency, 20, startPosition, 0.5f, coinCollectionSound );
	}

	public void AnimateCollectingXp( int xp, Vector3 startPosition )
	{
        // don't animate negative or zero xp.
        if( 0 >= xp )
		{
			return;
		}
		progressionPanel.updatingPanel = false;
		AnimateSet(xp, xpIcon, 4, hudXpIconTransform, progressionPanel.BumpXp, 20, startPosition, 0.5f, xpCollectionSound);
	}

	public void AnimateCollectingResources(int softCurrency1, int xp, Vector3 startPosition )
	{
		currencyPanel.updatingPanel = false;
		progressionPanel.updatingPanel = false;
		AnimateSet(softCurrency1, softCurrency1Icon, 4, hudSoftCurrency1IconTransform, currencyPanel.BumpSoftCurrency1, 20, startPosition, 0.5f, coinCollectionSound);
		AnimateSet(xp, xpIcon, 4, hudXpIconTransform, progressionPanel.BumpXp, 20, startPosition, 0.5f, xpCollectionSound);
	}

	public void AnimateCollectingPremiumCurrency( int premiumCurrency, Vector3 startPosition )
	{
		currencyPanel.updatingPanel = false;
        SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.CASH_COLLECTED);
        AnimateSet(premiumCurrency, hardCurrencyIcon, 1, hudPremiumCurrencyIconTransform, currencyPanel.BumpPremiumCurrency, 20, startPosition, 0.5f, coinCollectionSound);
	}

	public void AnimateCollectingSoftCurrency1( int softCurrency1, Vector3 startPosition )
	{
		currencyPanel.updatingPanel = false;
        SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.CASH_COLLECTED);
        AnimateSet(softCurrency1, softCurrency1Icon, 4, hudSoftCurrency1IconTransform, currencyPanel.BumpSoftCurrency1, 20, startPosition, 0.5f, coinCollectionSound);
	}

	public void AnimateCollectingSoftCurrencyOnRentIncomeUI( int softCurrency1, Vector3 startPosition, Transform endTransform, Action<int> BumpAnimation, System.Action completeCallback )
	{
		// Unlike the other currency paths, this leaves the currency panel updating, and the
		// caller's own target and bump callback take the place of the HUD icon.
		currencyPanel.updatingPanel = true; 
        SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.CASH_COLLECTED);
        AnimateSet(softCurrency1, softCurrency1Icon, 4, endTransform, BumpAnimation, 20, startPosition, 0.5f, coinCollectionSound, 250.0f, null, completeCallback);
	}

    public void AnimateUpdatingHotelStarRating( int starCount, float targetRating, Vector3 startPosition, System.Action completeCallback )
    {
        SoundManager.DispatchSoundEvent( SoundManager.SoundEvent.CASH_COLLECTED );
        // The star panel's lerp toward targetRating starts now, alongside the flight; starCount
        // icons spawn one per star, up to 20.
        hotelStarSlidingPanel.SetLerpTarget( targetRating, 0.5f );
        AnimateSet( starCount, hotelStarIcon, 1, hudHotelStarRatingTransform, hotelStarSlidingPanel.Bump, 20, startPosition, 0.5f, coinCollectionSound, 250.0f, null, completeCallback );
    }

    public void AnimateCollectingDecoPoints( int points, Sprite sprite, Color color, Vector3 startPosition, Transform target, Action<int> stepCallback, System.Action completeCallback )
	{
		// One icon per point up to 20, with each copy tinted with color.
		AnimateSet(points, sprite, 1, target, stepCallback, 20, startPosition, 0.5f, xpCollectionSound, 250.0f, color, completeCallback);
	}

	public void AnimateDecoReturnToInventory(Sprite sprite, float scale, Vector3 startPosition, Transform target, Action<int> bumpIcon)
	{
        // These single-icon paths pass limit 1, cap 1 and radius 0, so exactly one copy appears,
        // grows in place without spreading, then flies to target and bumps it by 1.
        AnimateSet(1, sprite, 1, target, bumpIcon, 1, startPosition, scale, xpCollectionSound, 0);
	}

	public void AnimateTelegramFliesToTheHUD(Sprite sprite, float scale, Vector3 startPosition, Transform target, Action<int> bumpIcon)
	{
		AnimateSet(1, sprite, 1, target, bumpIcon, 1, startPosition, scale, xpCollectionSound, 0);
	}

	public void AnimateDecoFliesToShop(Sprite sprite, float scale, Vector3 startPosition, Transform target, Action<int> bumpIcon) 
	{
		AnimateSet(1, sprite, 1, target, bumpIcon, 1, startPosition, scale, xpCollectionSound, 0);
	}

    public void AnimateFragmentFliesToGuestBook(GameObject fragment, float scale, Vector3 startPosition, Transform target, Action<int> bumpIcon)
	{
		// Clones the given fragment directly instead of building an Image, so fragment itself is
		// not destroyed and must carry a RectTransform.
		AnimateSet(1, fragment, 1, target, bumpIcon, 1, startPosition, scale, xpCollectionSound, 0);
	}

	/// <summary>
	/// Builds a template GameObject with an Image, which brings a RectTransform, and tints it so
	/// that every clone inherits the tint. The template is destroyed after the clones are made;
	/// Unity defers that destroy to the end of the frame.
	/// </summary>
	private void AnimateSet(int limit, Sprite icon, int step, Transform destination, System.Action<int> bumpIcon, int cap, Vector3 startPosition, float scale = 0.5f, SoundManager.SoundEvent collectionSoundEvent = SoundManager.SoundEvent.START_UNLOCKING, float radius = 250.0f, Color? tintColor = null, System.Action completeCallback  = null )
	{
		var go = new GameObject();
		var image = go.AddComponent<Image>();
		image.sprite = icon;
		if (tintColor != null)
		{
			image.color = (Color)tintColor;
		}
		AnimateSet(limit, go, step, destination, bumpIcon, cap, startPosition, scale, collectionSoundEvent, radius, tintColor, completeCallback);
		GameObject.Destroy(go);
	}

	/// <summary>
	/// Chooses step so that roughly cap copies spawn, each worth step units. For limit 100 and step
	/// 4 there would be 25 &gt; 20, so step becomes ceil(100 / 20) = 5 and 20 copies spawn, each
	/// bumping 5. A step above limit falls back to 1, so limit 3 with step 4 spawns 3 copies.
	/// </summary>
	private void AnimateSet(int limit, GameObject obj, int step, Transform destination, System.Action<int> bumpIcon, int cap, Vector3 startPosition, float scale = 0.5f, SoundManager.SoundEvent collectionSoundEvent = SoundManager.SoundEvent.START_UNLOCKING, float radius = 250.0f, Color? tintColor = null, System.Action completeCallback  = null )
	{
		if (step > limit)
		{
			step = 1;
		}
		int numberOfAnimations = limit / step;
		if (numberOfAnimations > cap)
		{
			step = (int)(Mathf.Ceil((float)limit / (float)cap));
		}
		// One info object per call; every copy's completion closure captures this same instance,
		// which is how the last arrival is detected.
		var info = new RewardCollectionInfo();
		info.counter = 0;
		info.step = step;
		info.targetTransform = destination;
		info.bumpCallback = bumpIcon;
        info.soundEventType = collectionSoundEvent;
        info.completeCallback = completeCallback;

		// With limit 0 no icon is spawned, so the panel reset and completeCallback run right after
		// the loop.
		for (int i = 0; i < limit; i += step)
		{
			GameObject iconContainer = (GameObject)Instantiate(obj);
			// Parented under this object so that localPosition, radius and scale below are in this
			// canvas's space; position is then overwritten with startPosition.
			iconContainer.transform.SetParent( transform );
			RectTransform rt = iconContainer.GetComponent<RectTransform>();
			rt.localScale = Vector3.one * scale;
            rt.position = startPosition;
			info.counter++;

			Sequence joinSequence = DOTween.Sequence();
			// this places the icon container away from the startPosition - 
			// in the UI event camera coordinate space
            var dest = rt.localPosition + (Vector3)UnityEngine.Random.insideUnitCircle * radius;
			// Grows to 1.5 times the start scale while spreading; OnComplete divides by 1.5 to
			// shrink it back.
			var size = rt.localScale * 1.5f;
			// The burst and return phases each last 0.1 to 0.4 seconds, randomised per copy.
			float moveTime = UnityEngine.Random.value * 0.3f + 0.1f;

            // The completion callback and the OutCubic ease are set on the whole sequence, so
            // phase two begins only after both the move and the scale tween finish.
            joinSequence.Append(
                rt.DOLocalMove(dest, moveTime)
            ).OnComplete(() => OnComplete(iconContainer, info)).Join(rt.DOScale(size, moveTime)).SetEase(Ease.OutCubic).Play();
		}
		if (info.counter == 0)
		{
			currencyPanel.updatingPanel = true;
			progressionPanel.updatingPanel = true;
			productsInventoryBalancePanel.updatingPanel = true;
			if (null != completeCallback)
			{
				completeCallback();
			}
		}
	}

	/// <summary>
	/// Phase two shrinks the copy back to its pre-burst scale. With a target it also moves the copy
	/// to the target's world origin, the TransformPoint of zero; without a target it shrinks where
	/// it is.
	/// </summary>
	private void OnComplete(GameObject iconContainer, RewardCollectionInfo info)
	{
		Sequence sequence = DOTween.Sequence();
        bool hasTarget = null != info && null != info.targetTransform;
        Vector3 pos = hasTarget ? info.targetTransform.TransformPoint( Vector3.zero ) : iconContainer.transform.position;

		Vector3 size = iconContainer.transform.localScale / 1.5f;
		float fadeTime = UnityEngine.Random.value * 0.3f + 0.1f;

        sequence.Append(
            iconContainer.transform.DOScale( size, fadeTime )
        ).OnComplete(() => OnComplete2(iconContainer, info)).SetEase(Ease.InCubic);
        if( hasTarget )
        {
            sequence.Join(
                iconContainer.transform.DOMove( pos, fadeTime)
            );
        }
        sequence.Play();
    }

	/// <summary>
	/// Runs once per copy: the bump receives step, not the remaining amount, and the sound plays on
	/// every arrival. The counter belongs to one AnimateSet call, so when one call of a pair, as in
	/// AnimateCollectingResources, lands first, it already turns updating back on for all three
	/// panels.
	/// </summary>
	private void OnComplete2(GameObject iconContainer, RewardCollectionInfo info)
	{
		Destroy(iconContainer);
		if (info == null)
		{
			return;
		}
		if (null != info.bumpCallback)
		{
			info.bumpCallback(info.step);
		}
        SoundManager.DispatchSoundEvent( info.soundEventType );
		info.counter--;
		if (info.counter == 0)
		{
			currencyPanel.updatingPanel = true;
			progressionPanel.updatingPanel = true;
			productsInventoryBalancePanel.updatingPanel = true;
            if (null!=info.completeCallback)
            {
                info.completeCallback();
            }
		}
    }

	public class RewardCollectionInfo
	{
		public int counter;
		public int step;
		public Transform targetTransform;
		public Action<int> bumpCallback;
		public SoundManager.SoundEvent soundEventType;
		public System.Action completeCallback;
	}

}
