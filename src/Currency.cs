using System;
using UnityEngine;

/// <summary>
/// The class that stores the currency the player has
/// </summary>
public class Currency 
{
    /// <summary>
    /// Public and writable, so Instance can be bypassed or the object replaced from outside.
    /// </summary>
    public static Currency s_Instance;

    [Persister.CloudSerialized]
    private int m_SoftCurrency1;

    [Persister.CloudSerialized]
    private int m_PremiumCurrency;

    [Persister.CloudSerialized]
    private int m_SocialCurrency;

    private static readonly string CURRENCY_FILE_NAME = "Currency";
    
    /// <summary>
    /// How the coin was obtained by player.
    /// </summary>
    public enum CoinSourceType {
        /// <summary>
        /// Each enum starts at its own base (1, 1001, 2001, 3001), so the cast values passed to
        /// tracking do not overlap between enums.
        /// </summary>
        Unknown = 1,
        OrderFulfilled,
        GuestRoomContractReward,
        LevelupReward,
        FirstGameStart,
        Cheat,
    }
            
    /// <summary>
    /// How the coin was spent by player.
    /// </summary>
    public enum CoinSpendType {
        Unknown = 1001,
        DecoPurchased,
        HotelFloorUnlocked,
        MillSlotUnlocked,
        GuestRoomUnlocked,
        GuestRoomUpgraded,
        MillPurchased,
    }
    
    /// <summary>
    /// How the gem was obtained by player.
    /// </summary>
    public enum GemSourceType {
        Unknown = 2001,
        BonusReward,
        LevelupReward,
        FirstGameStart,
        Cheat,
    }    
    
    /// <summary>
    /// How the gem was spent by player.
    /// </summary>
    public enum GemSpendType {
        Unknown = 3001,
        MissingResources_HotelFloorUnlocked,
        MissingResources_DecoPurchased,
        MissingResources_ParallelMillSlotUnlocked,
        MissingResources_ProductStarted,
        MissingResources_GuestRoomUnlocked,
        MissingResources_GuestRoomUpgraded,
        MissingResources_OrderDeliveryStarted,
        SerialMillSlotUnlocked,
        ProductSpeedup,
        BuildMillSpeedup, 
        OrderRecoverySpeedup,
    }

	/// <summary>
	/// An enum of all the possible transaction fail reasons
	/// </summary>
	public enum TransactionFailReason {
		NotEnoughCoins,
		NotEnoughGems,
		NotEnoughPremiumCurrency,
		NoFreeProductionSlots,
		NotEnoughResources,
		InventoryIsFull,
		InsufficientIngredients,
		EmptyTap,
        isLocked,
	}

	/// <summary>
	/// Currency types.
	/// </summary>
	public enum Type {
		/// <summary>
		/// Only Soft1, Premium and Social have balances here; Reset and the other methods ignore
		/// WishingWellToken and Max.
		/// </summary>
		Soft1,
        Premium,
        Social,
        WishingWellToken,
        Max,
	}

	private Currency() {}

	/// <summary>
	/// Raised when any currency is changed. 
	/// </summary>
	public event Action<Type, int> OnCurrencyChanged = (a, b) => {};
    
    /// <summary>
    /// Gets the amount of soft currency
    /// </summary>
    /// <value>The amount of coins</value>
    public int SoftCurrency1 { get { return m_SoftCurrency1; } }

    /// <summary>
    /// Gets the amount of premium currency.
    /// </summary>
    /// <value>The amount of gems</value>
    public int PremiumCurrency { get { return m_PremiumCurrency; }}

    /// <summary>
    /// Gets the amount of social currency.
    /// </summary>
    /// <value>The amount of loyalty currency</value>
    public int SocialCurrency { get { return m_SocialCurrency; }}

    /// <summary>
    /// Gets the singleton of the currency class
    /// </summary>
    /// <value>Currency</value>
    public static Currency Instance { 
        get { 
            // Lazily made and not thread safe; StaticClean sets it back to null so the next access
            // creates a fresh, zeroed object.
            if (s_Instance == null) {
                s_Instance = new Currency();
            }
            return s_Instance; 
        } 
    }

	/// <summary>
	/// This function handles the destruction of the static instance of the class
	/// during game's cleanup stage.
	/// </summary>
	[StaticClean]
	public static void StaticClean() {
		s_Instance = null;
	}

    /// <summary>
    /// Loads the currency from the db
    /// </summary>
    public static void Load() {
        Persister.Load(CURRENCY_FILE_NAME, Instance);
    }

    /// <summary>
    /// Saves the currency to the db
    /// </summary>
    public static void Save() {
        PlayerDataManager.instance.Save(CURRENCY_FILE_NAME, Instance);
    }

	/// <summary>
	/// Notify other objects which are listening on OnCurrencyChanged.
	/// </summary>
	/// <param name="currencyType">Currency type.</param>
	/// <param name="deltaAmount">Delta amount.</param>
    /// <param name="triggerCallback">Should callback be triggered</param>
	private void NotifyCurrencyChanged (Type currencyType, int deltaAmount, bool triggerCallback = true) {

        // Tell others
        if (triggerCallback)
        {
    		OnCurrencyChanged (currencyType, deltaAmount);
        }

		// A save runs for every add or deduct, so a batch of changes causes one save each.
		Save();
    }
	
	/// <summary>
	/// Reset currency type to 0 if something goes wrong.
	/// </summary>
	/// <param name="currencyType">Currency type.</param>
	public void Reset(Currency.Type currencyType) {
		switch(currencyType) {
		case Currency.Type.Soft1: 
			m_SoftCurrency1 = 0;
			break;

		case Currency.Type.Premium: 
			m_PremiumCurrency = 0;
			break;

		case Currency.Type.Social:
			m_SocialCurrency = 0;
			break;
		}         
	}

	// SO1 or S1 currency

    /// <summary>
    /// Checks whether we have enough coins to afford
    /// </summary>
    /// <param name="i">Cost</param>
    /// <returns>If we have funds</returns>
    public bool CanAffordSoft1(int i) { return m_SoftCurrency1 >= i; }

    /// <summary>
    /// Deducts soft currency from the player
    /// </summary>
    /// <param name="amount">Amount to deduct</param>
    public void DeductSoft1(int amount, CoinSpendType spendType) {
        // A deduction that would go below zero is refused and only logged, so the caller is not
        // told it failed. For example balance 50 minus 80 gives -30, which is refused.
        int nextBalance = m_SoftCurrency1 - amount;
        if (0 > nextBalance) {
            Debug.LogWarning("Negative amount after deduction: " + nextBalance);
            return;
        }

        m_SoftCurrency1 = nextBalance;

        // Track this
        GameTracker.TrackSCFlow(ProgressionModel.Instance.currentLevel, -amount, SoftCurrency1, spendType.ToString(), (int) spendType);

        NotifyCurrencyChanged(Currency.Type.Soft1, -amount);
    }

    /// <summary>
    /// Adds soft currency to the player
    /// </summary>
    /// <param name="amount">Amount to add</param>
    public void AddSoft1(int amount, CoinSourceType sourceType, bool triggerCallback = true) {
        // Zero and negative amounts are refused; a zero or negative deduction passed to a Deduct
        // method is not refused and raises the balance.
        if (0 >= amount) {
            Debug.LogWarning("Invalid amount: " + amount);
            return;
        }

        // The sum is not checked for int overflow.
        m_SoftCurrency1 += amount;
                
        // Track this
        GameTracker.TrackSCFlow(ProgressionModel.Instance.currentLevel, amount, SoftCurrency1, sourceType.ToString(), (int) sourceType);
        
        NotifyCurrencyChanged(Currency.Type.Soft1, amount, triggerCallback);
    }

    /// <summary>
    /// Checks whether we have enough gems to afford
    /// </summary>
    /// <param name="i">Cost</param>
    /// <returns>If we have funds</returns>
    public bool CanAffordPremium(int i) { return m_PremiumCurrency >= i; }

    /// <summary>
    /// Deducts premium currency from the player
    /// </summary>
    /// <param name="amount">Amount to deduct</param>
    public void DeductPremium(int amount, GemSpendType spendType) {
        int nextBalance = m_PremiumCurrency - amount;
        
        if (0 > nextBalance) {
            Debug.LogWarning("Negative amount after deduction: " + nextBalance);
            return;
        }

        m_PremiumCurrency = nextBalance;

        // Track this
        GameTracker.TrackHCFlow(ProgressionModel.Instance.currentLevel, -amount, PremiumCurrency, spendType.ToString(), (int) spendType);

        NotifyCurrencyChanged(Currency.Type.Premium, -amount);
    }

    /// <summary>
    /// Adds premium currency to the player
    /// </summary>
    /// <param name="amount">Amount to add</param>
    public void AddPremium(int amount, GemSourceType sourceType, bool triggerCallback = true) {
        if (0 >= amount) {
            Debug.LogWarning("Invalid amount: " + amount);
            return;
        }

        m_PremiumCurrency += amount;
        
        // Track this
        GameTracker.TrackHCFlow(ProgressionModel.Instance.currentLevel, amount, PremiumCurrency, sourceType.ToString(), (int) sourceType);
        
        NotifyCurrencyChanged(Currency.Type.Premium, amount, triggerCallback);
    }

    /// <summary>
    /// Tries the gem transaction.
    /// </summary>
    /// <param name="i">The cost.</param>
    /// <param name="success">On purchase success callback.</param>
    /// <param name="failure">On purchase fail callback.</param>
	public void TryPremiumTransaction(int i, GemSpendType spendType, System.Action success, System.Action failure) {
		// Affordability is checked first, so DeductPremium's negative-balance guard does not
		// trigger along this path.
		if (this.CanAffordPremium(i)) {
			this.DeductPremium(i, spendType);
			success();
		} else {
			failure();
		}
	}

    /// <summary>
    /// Tried the soft1 transaction.
    /// </summary>
    /// <param name="i">The cost.</param>
    /// <param name="success">On purchase success callback.</param>
    /// <param name="failure">On purchase fail callback.</param>
    public void TrySoft1Transaction(int i, CoinSpendType spendType, System.Action success, System.Action<int> failure) {
		if (this.CanAffordSoft1(i)) {
			this.DeductSoft1(i, spendType);
			success();
		} else {
			// Deficit is the shortfall; for example a cost of 120 with 90 coins passes 30 to
			// failure.
			int deficit = i - m_SoftCurrency1;
			failure(deficit);
		}
    }

	// Social currency
	
	public bool CanAffordSocialCurrency(int i) { return SocialCurrency >= i; }
	
	public void AddSocialCurrency(int amount) {
		if (0 >= amount) {
			Debug.LogWarning("Invalid amount: " + amount);
			return;
		}

		m_SocialCurrency += amount;

		// Social currency changes are not sent to GameTracker, unlike coins and gems.
		NotifyCurrencyChanged(Currency.Type.Social, amount);
	}

	public void DeductSocialCurrency(int amount) {
		int nextBalance = SocialCurrency - amount;
		if (0 > nextBalance) {
			Debug.LogWarning("Negative amount after deduction: " + nextBalance);
			return;
		}

		m_SocialCurrency = nextBalance;

		NotifyCurrencyChanged(Currency.Type.Social, -amount);
	}

	public void TrySocialCurrencyTransaction(int i, Action success, Action<int> failure) {
		if (this.CanAffordSocialCurrency(i)) {
			this.DeductSocialCurrency(i);
			success();
		} else {
			int deficit = i - SocialCurrency;
			failure(deficit);
		}
	}
}
