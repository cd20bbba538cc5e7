/*
 * Sets up and guards the player's save data on top of Persister. Initialize reads the bundled save
 * version and then does one of three things: creates fresh data for a new player, purges and
 * recreates data whose stored version differs, or loads each subsystem's saved state. Only on
 * success does it mark itself initialized, which lets Update pump Persister and Save() flush.
 * SaveGameMetaData holds the version stored under META_FILENAME, and saves are refused while the
 * loaded data belongs to an NPC.
 */
using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;
using CollectionExtensions;

public class SaveGameMetaData
{
    /// <summary>
    /// Parameterless constructor for deserialization. CheckPlayerDataVersion also uses it as an
    /// empty object for Persister.Load to fill.
    /// </summary>
    [JsonConstructor]
    public SaveGameMetaData() 
    { 
    }

    public SaveGameMetaData(string version)
    {
        this.version = version;
    }

    [Persister.CloudSerialized]
    public string version
    {
        get;
        private set;
    }

    public static readonly string META_FILENAME = "_META";
}

public class PlayerDataManager : MonoBehaviour
{
    /// <summary> s_PlayerPersistentPath / [player's game center ID or facebook ID] / </summary>
    public static readonly string s_PlayerPersistentPath = "SaveGames/Player";

    /// <summary> s_NPCPersistentPath / [player's game center ID or facebook ID] </summary>
    public static readonly string s_NPCPersistentPath = "SaveGames/NPC";

    public enum OwnerType
    {
        Player,
        NPC,
        Friend,
        Max
    };

    /// <summary>
    /// Set by LoadPlayerData and LoadNPCData. Both Save overloads refuse to write unless it is
    /// Player.
    /// </summary>
    private OwnerType m_OwnerType;
    public RoomControllerDataCollection roomControllerDataCollection { get; set; }
    public UnlockRoomManagerDataCollection roomUnlockDataCollection { get; set; }
    public GuestRoomDataCollection guestRoomDataCollection { get; set; }

    /// <summary>
    /// Set only at the end of a successful Initialize and cleared by DeletePlayerSaveData. While
    /// false, Update does not pump Persister and Save() refuses.
    /// </summary>
    private bool m_IsInitialized = false;
    public static PlayerDataManager instance { get; private set; }

    [SerializeField] float m_SaveIntervalSeconds = 5.0f;

    public bool IsPlayer()
    {
        return OwnerType.Player == m_OwnerType;
    }

    public bool IsNewPlayer()
    {
        // A player counts as new when the Persister data directory does not exist yet.
        var gamePersistentPath = Persister.GetDataPath();

        if (Directory.Exists(gamePersistentPath))
            return false;

        return true;
    }

    [StaticClean]
    static void StaticClean()
    {
        instance = null;
    }

    void Awake()
    {
        // The last Awake wins as the shared instance, and StaticClean resets it to null.
        instance = this;
    }

    public void Initialize()
    {
        Persister.Initialize(s_PlayerPersistentPath);
        Persister.PersisterFlushTimeInSeconds = m_SaveIntervalSeconds;
        OrderManagerModel.Instance.Initialize(Inventory.Instance);

        //Read the current game's version
        var gameVersion = GetSaveGameVersion();
        // An empty version aborts before anything loads and leaves the manager uninitialized, so
        // nothing is flushed this session.
        if (string.IsNullOrEmpty(gameVersion))
        {
            Debug.LogWarning("Failed to get game version.");
            return;
        }

        if (IsNewPlayer())
        {
            if (!CreateNewSaveData(gameVersion))
            {
                Debug.LogWarning("Failed to create new save data");
                return;
            }
        }

        else
        {
            //Purge if version does not match
            if (!CheckPlayerDataVersion(gameVersion))
            {
                Debug.Log("Purging old save data");
                DeletePlayerSaveData();

                if (!CreateNewSaveData(gameVersion))
                {
                    Debug.LogWarning("Failed to create new save data");
                    return;
                }
            }
            else
            {
                LoadPlayerData();
            }
        }

        m_IsInitialized = true;
    }

    string GetSaveGameVersion()
    {
        string versionFile = "save_version";
        var textAsset = Resources.Load<TextAsset>(versionFile);
        if (null == textAsset)
        {
            Debug.LogWarning("Missing version file = " + versionFile);
            return string.Empty;
        }

        // Only the first line counts: "v\r\nnotes" yields "v". An empty file yields an empty
        // string, which Initialize treats as failure.
        var firstLine = textAsset.text.Split(new char[] { '\r', '\n' }).FirstOrDefault();
        return firstLine;
    }

    
    bool CheckPlayerDataVersion(string currentVersion)
    {
        var meta = new SaveGameMetaData();
        Persister.Load(SaveGameMetaData.META_FILENAME, meta);
        // If nothing fills version it stays null, which never equals the non-empty current
        // version, so the data gets purged.
        if (meta.version == currentVersion)
        {
            Debug.Log("Save data version matches current game version = " + meta.version);
            return true;
        }

        Debug.Log("Existing save data version = " + meta.version + ", current game version = " + currentVersion);
        return false;
    }

    public bool CreateNewSaveData(string version)
    {
        try
        {
            //Write because we are loading in a fresh state, SAVES the next second
            Persister.Save(SaveGameMetaData.META_FILENAME, new SaveGameMetaData(version));

            //Now load in case save data was somehow corrupted
            LoadPlayerData();

            Debug.Log(string.Format("Creating new save data [path = {0}, version = {1}]",
                Persister.GetDataPath(), 
                version));

            var settings  = GameConfig.Instance.settings;
						int startSoftCurrency1 = settings.GetAs<string, object, int>("start_soft_currency1", 0);
						int startPremiumCurrency = settings.GetAs<string, object, int>("start_premium_currency", 0);
						int startSocialCurrency = settings.GetAs<string, object, int>("start_social_currency", 0);
						 
            //Soft and Premium Currency are stored outside PlayerDataManager
            Currency.Instance.Reset(Currency.Type.Soft1);
            Currency.Instance.Reset(Currency.Type.Premium);
						Currency.Instance.Reset(Currency.Type.Social);

            Currency.Instance.AddSoft1(startSoftCurrency1, Currency.CoinSourceType.FirstGameStart, true);
            Currency.Instance.AddPremium(startPremiumCurrency, Currency.GemSourceType.FirstGameStart, true);
						Currency.Instance.AddSocialCurrency(startSocialCurrency);

            TelegramController.Instance.InitializePredifinedTelegramStates();

            // Flushes through SaveInternal because Save() would refuse here: m_IsInitialized is
            // only set after this returns to Initialize.
            SaveInternal();

            return true;
        }
        catch (Exception e)
        {
            // On any failure the partial saves are deleted and false is returned, so Initialize
            // stops without marking itself initialized.
            Debug.LogError(e.StackTrace);
            DeletePlayerSaveData();

        }

        return false;
    }

    public void DeletePlayerSaveData()
    {
        // Cleared first, so Update stops pumping Persister and Save() refuses until Initialize
        // succeeds again.
        m_IsInitialized = false;

        Persister.allowFlush = true;
        Persister.DeleteSaves();
    }

    public void LoadPlayerData()
    {
        // Marks the data as the player's, so saving is allowed.
        m_OwnerType = OwnerType.Player;

        Currency.Load();
        ProgressionModel.Load();
        Inventory.Load();
        DecoInventory.Load();
        Refinements.Load();
        UnlockRoomManager.Load();
        HotelBasementManager.Load();
        OrderManagerModel.Load();
        HotelManager.Load();
        GuestData.Load();
        GuestRoom.Load();
        TelegramController.Load();
        HintSystem.Load();
        CutSceneManager.Load();

        CheatsManager.Load();
    }

    public void LoadNPCData()
    {
        // NPC state comes from the NpcPlayerTemplate rather than from saves. The NPC owner type
        // keeps both Save overloads from writing it over the player's data.
        m_OwnerType = OwnerType.NPC;

        Persister.LoadFromTemplate(ProgressionModel.PROGRESSION_MODEL_FILE_NAME, ProgressionModel.Instance, "NpcPlayerTemplate");
        ProgressionModel.Instance.Initialize();

        Persister.LoadFromTemplate(DecoInventory.DECO_INVENTORY_FILE_NAME, DecoInventory.Instance, "NpcPlayerTemplate");

        HotelManager.LoadForNPC();
    }

    public void Save(string identification, object source)
    {
        // Checks ownership only and not m_IsInitialized, unlike Save().
        if (m_OwnerType != OwnerType.Player)
        {
            Debug.LogWarning("Do not Save when Player is not the data owner.");
            return;
        }

        Persister.Save(identification, source);
    }

    public void Save()
    {
        if (!m_IsInitialized)
        {
            Debug.LogWarning("Not yet initialized.");
            return;
        }

        if (m_OwnerType != OwnerType.Player)
        {
            Debug.LogWarning("Do not Save when Player is not the data owner.");
            return;
        }

        SaveInternal();
    }

    void SaveInternal()
    {
        Persister.Flush();
    }

    void Update()
    {
        // Persister.Update is only pumped once Initialize has succeeded.
        if(!m_IsInitialized)
            return;
        
        Persister.Update();
    }
}
