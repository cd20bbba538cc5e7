/*
 * Debug cheats panel for the hotel game: a scene singleton whose public methods are wired to UI
 * widgets and act on game singletons to grant currency, items, decos, fragments, levels, floors
 * and rooms, end the tutorial, reset or snapshot save data, and switch scenes. Three toggle states
 * are persisted through Persister under their own file name. Initialize copies them onto the
 * toggles and applies the audio state, and the Eval methods write toggle changes back and save.
 * Awake must have set Instance before the static Load or Save run, because both pass Instance as
 * the object to serialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Grand.Util;
using ValleMex;
using UberLogger;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CheatsManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared by StaticClean; the last CheatsManager to wake holds it.
    /// </summary>
    public static CheatsManager Instance { get; private set; }
    /// <summary>
    /// Raised by OnLevelUpdate and consumed by LevelUp to confirm that each AddXP call produced a
    /// level change.
    /// </summary>
    private bool levelledUp = false;
    private static readonly string CHEATS_MANAGER_FILE_NAME = "CheatsManager";
    /// <summary>
    /// These three CloudSerialized flags are the state Load and Save persist; the private setters
    /// mean only the Set methods below change them.
    /// </summary>
    [Persister.CloudSerialized] public bool isTutorialToggled { get; private set; }
    [Persister.CloudSerialized] public bool isSaveToDBToggled { get; private set; }
    [Persister.CloudSerialized] public bool isAudioToggled { get; private set; }

    [StaticClean]
    public static void StaticClean()
    {
        // CheatsTrigger checks Instance before opening the panel, so after this clear a click does
        // nothing.
        Instance = null;
    }

    public RectTransform contentTransform = null;

    public Text ksdkVersionText = null;
    public Text ksdkCoreUserIdText = null;
    public Text ksdkInstallIdText = null;

    public Toggle tutorialToggle = null;
    public Toggle saveToDBToggle = null;
    public Toggle showConsoleToggle = null;
    public Toggle audioToggle = null;

    public InputField guestIDInputField = null;
    public InputField itemIDInputField = null;
    public InputField itemAmountInputField = null;
    public InputField fragmentGuestIDInputField = null;
    public InputField fragmentAmountInputField = null;

    public Button[] loadSnapshotButton = null;
    public Dropdown mysteryRewardDropdown = null;

    /// <summary>
    /// Both references stay null until Initialize runs; HardResetAll and GuestCheckOut return early
    /// without them.
    /// </summary>
    private PlayerDataManager playerDataManager;
    private HotelManager hotelManager;

    /// <summary>
    /// The root object that Show activates and PlayCutScene deactivates.
    /// </summary>
    public GameObject panel = null;

    private void Awake()
    {
        Instance = this;
    }
 

    public void Show()
    {
        // Without a panel, nothing is shown and neither the console toggle nor the SDK text is
        // refreshed.
        if (null == panel)
            return;
        
        panel.gameObject.SetActive(true);

        // Copies the on-screen logger window's enabled state into the toggle, the reverse of
        // ToggleAppConsole; if no object named UberAppConsole exists, the toggle keeps its old
        // value.
        var ups = GameObject.Find("UberAppConsole");
        if (null != ups)
        {
            var l = ups.GetComponent<UberLoggerAppWindow>();
            showConsoleToggle.isOn = l.enabled;
        }

        RefreshKSDKInfo();
    }

    private void RefreshKSDKInfo()
    {
        // Until the SDK controller exists and reports itself initialized, the three labels keep
        // whatever text they already had.
        if (null == ValleMexController.Instance || !ValleMexController.Instance.IsInitialized)
            return;

        ksdkVersionText.text = ValleMex.ValleMex.GetVersion();
        ksdkCoreUserIdText.text = ValleMex.ValleMex.GetCoreUserId().ToString();
        ksdkInstallIdText.text = ValleMex.ValleMex.GetInstallId();
    }

    private void Start()
    {
        UpdateSnapshotButtonText();
        mysteryRewardDropdown.value = -1;
    }

    public void Initialize(PlayerDataManager playerDataManager, HotelManager hotelManager)
    {
        this.playerDataManager = playerDataManager;
        this.hotelManager = hotelManager;

        // Pushes the persisted flags into the UI, then applies the audio flag directly, so the
        // listener volume matches the saved state even if no toggle event fires.
        tutorialToggle.isOn = isTutorialToggled;
        saveToDBToggle.isOn = isSaveToDBToggled;
        audioToggle.isOn = isAudioToggled;

        SetAudioEnabled(isAudioToggled);
    }

    private void InitializeExposedCheatFields()
    {
        var cheatRowWidgetPrefab = Resources.Load<CheatRowWidget>("CheatRowWidget");

        var fieldsToExpose = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(x => x.GetTypes())
            .Where(t => Attribute.IsDefined(t, typeof(ExposeInCheatMenuAttribute)));

        foreach (var type in fieldsToExpose)
        {
            var instance = FindObjectOfType(type);
            if (null == instance)
                continue;

            var fields = type.GetFields()
                .Where(f => Attribute.IsDefined(f, typeof(ExposeInCheatMenuAttribute)));

            foreach (var field in fields)
            {
                var attr = field.GetCustomAttributes(typeof(ExposeInCheatMenuAsRangeAttribute), false)
                    .FirstOrDefault() as ExposeInCheatMenuAsRangeAttribute;

                if (null == attr)
                    continue;

                var rowWidgetInstance = Instantiate(cheatRowWidgetPrefab);
                rowWidgetInstance.transform.SetParent(contentTransform);
                rowWidgetInstance.nameText.text = string.Format("[{0}] {1}", type.Name, attr.name);
                rowWidgetInstance.fieldInfo = field;
                rowWidgetInstance.target = instance;

                var currentValue = Convert.ToSingle(field.GetValue(instance));
                rowWidgetInstance.SetValue(currentValue);
                rowWidgetInstance.slider.value = (currentValue - attr.min) / (attr.max - attr.min);
                rowWidgetInstance.slider.onValueChanged.AddListener((float value) =>
                {
                    var convertedValue = attr.min + value * (attr.max - attr.min);
                    rowWidgetInstance.SetValue(convertedValue);
                });

                rowWidgetInstance.transform.localScale = cheatRowWidgetPrefab.transform.localScale;
            }
        }
    }

    ///Not very good way of detecting level up because its based on successfully fetching an asset. 
    private void OnLevelUpdate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
    {
        // Runs synchronously inside AddXP when the model raises OnLevelUpdate; its arguments are
        // ignored.
        levelledUp = true;
    }

    public void LevelUp(int totalLevelUps)
    {
        // Checked only once, before the loop; reaching max level partway through is caught by the
        // missing level event instead.
        if (ProgressionModel.Instance.isPlayerMaxLevel)
            return;

        // The queue is disabled and the handler attached only until the end of this method, so the
        // handler sees only level events caused by the cheat.
        PresentationQueue.Instance.Disabled = true;
        ProgressionModel.Instance.OnLevelUpdate += OnLevelUpdate;

        for (int i = 0; i < totalLevelUps; i++)
        {
            // Adds exactly the XP still missing for the next level, so each pass should raise one
            // level. Example: with totalLevelUps 3, if the second AddXP raises no OnLevelUpdate,
            // the warning is logged and the loop stops after one level.
            int xpGained = ProgressionModel.Instance.GetXpNeededToNextLevel();
            ProgressionModel.Instance.AddXP(xpGained, ProgressionModel.XpSourceType.Cheat);

            //assert that we generated a level up event.
            if (!levelledUp)
            {
                Debug.LogWarning("Failed to level up.");
                break;
            }
            else
            {
                // Cleared so that the next pass must raise its own event.
                levelledUp = false;
            }

        }

        // Runs even after a break, so the handler never stays attached beyond this call.
        ProgressionModel.Instance.OnLevelUpdate -= OnLevelUpdate;
        PresentationQueue.Instance.Disabled = false;
        // A CurrencyPanel must exist in the scene, because FindObjectOfType returns null otherwise
        // and this line would throw.
        FindObjectOfType<CurrencyPanel>().updatingPanel = true;

    }

    public void DisposeTutorial()
    {
        // Does nothing unless a tutorial is loaded.
        if (HintSystem.HasAnyLoadedTutorial())
        {
            HintSystem.UnloadTutorial();
            // Each named object is looked up by name and skipped when absent; the two mist covers
            // are hidden and the lobby's ready indicator is shown.
            GameObject m1 = GameObject.Find("mist_cover_01");
            if (m1 != null)
            {
                m1.SetActive(false);
            }
            GameObject m2 = GameObject.Find("mist_cover_02");
            if (m2 != null)
            {
                m2.SetActive(false);
            }

            GameObject lobby = GameObject.Find("Lobby");
            if (lobby != null)
            {
                // Passing true lets GetComponentInChildren find the indicator even while its
                // object is inactive, which is the state this block switches on.
                OrderReadyIndicator orderReadyIndicator = lobby.GetComponentInChildren<OrderReadyIndicator>(true);

                if (orderReadyIndicator != null)
                {
                    orderReadyIndicator.gameObject.SetActive(true);
                }
                else
                {
                    Debug.Log("Ready indicator not found");
                }

            }
            else
            {
                Debug.Log("Lobby not found");
            }

            HotelTouchManager.Instance.ignoreGestures = false;
            HotelTouchManager.Instance.TransitionKey = string.Empty;

            // Next, the predefined order and telegram sequences are bypassed, Persister flushing
            // is re-enabled, and the progression flags are set before the model is saved once.
            TutorialEventHandler.StaticClean();
            OrderManagerModel.Instance.BypassPredefinedOrders();
            TelegramController.Instance.BypassPredefinedTelegram();

            Persister.allowFlush = true;

            ProgressionModel.Instance.basementCloudRemoved = true;
            ProgressionModel.Instance.villageCloudRemoved = true;
            ProgressionModel.Instance.freeSpeedup = false;
            ProgressionModel.Save();
        }
    }

    public void HardResetAll()
    {
        // Requires Initialize to have supplied the player data manager.
        if (null == playerDataManager)
        {
            Debug.LogWarning("Missing player data manager.");
            return;
        }

        // KillAll(false) stops every tween without jumping it to its end state.
        DOTween.KillAll(false);

        playerDataManager.DeletePlayerSaveData();
        PlayerPrefs.DeleteAll();
        TutorialUIControl.StaticClean();
        // The scene is not reloaded; the on-screen message asks the player to restart.
        FloatingFeedbackTextManager.Instance.ShowText("DATA HAS RESET. PLEASE RESTART THE GAME NOW.", 100f, 0f);
    }

    public void SaveAsNpcHotel()
    {
        UberLogger.Logger.Log(null, null, LogSeverity.Warning, "Not yet implemented");
    }


    public void LoadNpcHotel()
    {
        // Saves the game through the GameLoop object before loading the Hotel scene, which
        // LoadPlayerHotel does not do.
        GameObject gameLoop = GameObject.Find("GameLoop");
        GameLoop gameLoopComponent = gameLoop.GetComponent<GameLoop>();
        gameLoopComponent.SaveGame();

        DOTween.KillAll(false);

        TutorialUIControl.StaticClean();
        SceneManager.LoadScene("Hotel");
    }

    public void LoadPlayerHotel()
    {
        // Stops all tweens and clears the tutorial UI statics, then reloads the Hotel scene
        // without saving.
        DOTween.KillAll(false);

        TutorialUIControl.StaticClean();

        SceneManager.LoadScene("Hotel");
    }

    public void AddDiamonds(int quantity)
    {
        // Both currency grants are tagged with the Cheat source type, and the quantity is passed
        // through unchanged.
        Currency.Instance.AddPremium(quantity, Currency.GemSourceType.Cheat);
    }

    public void AddGold(int quantity)
    {
        Currency.Instance.AddSoft1(quantity, Currency.CoinSourceType.Cheat);
    }


    public void UnlockFloor()
    {
        // Assert.IsNotNull returns false for a null HotelManager, and the method then stops.
        if (!Assert.IsNotNull(HotelManager.Instance, "HotelManager instance is null"))
            return;

        // Upgrade returns false when no floor can be unlocked; after a true result,
        // currentHotelLevel is the new floor's id, which is used below to create that floor's
        // guests.
        if (HotelManager.Instance.Upgrade() == false)
        {
            UberLogger.Logger.Log(null, null, LogSeverity.Message, "No floors unlocked - probably at max level (" + ProgressionModel.Instance.currentHotelLevel + ")");
            return;
        }

        UberLogger.Logger.Log(null, null, LogSeverity.Message, "Unlocked floor " + ProgressionModel.Instance.currentHotelLevel);

        //generate guest data
        int floorId = ProgressionModel.Instance.currentHotelLevel;

        List<GuestStaticData> guests = new List<GuestStaticData>();
        // Fills the list with the floor's guest static data and creates a GuestData entry per
        // guest id; guest, room-unlock and hotel data are then saved and touch handling is reset.
        GuestStaticData.GetAllNonAlloc(guests, floorId, false);
        var guests_count = guests.Count;
        for (int guestI = 0; guestI < guests_count; guestI++)
        {
            GuestData.New(guests[guestI].guestId);
        }

        GuestData.Save();
        UnlockRoomManager.Save();
        HotelManager.Save();

        HotelTouchManager.Instance.Reset();
    }

    public void UnlockAllFloors()
    {
        int unlockedFloors = 0;
        // Loops until Upgrade fails, creating and saving each new floor's guests. Example: with
        // two floors still lockable there are two passes, the log shows "Unlocked floors: 2", and
        // room and hotel data are saved once afterwards.
        while (HotelManager.Instance.Upgrade())
        {
            ++unlockedFloors;

            UberLogger.Logger.Log(null, null, LogSeverity.Message, "Unlocked floor " + ProgressionModel.Instance.currentHotelLevel);

            //generate guest data
            int floorId = ProgressionModel.Instance.currentHotelLevel;

            // A fresh list on each pass keeps one floor's guests from being created again on the
            // next pass.
            List<GuestStaticData> guests = new List<GuestStaticData>();
            GuestStaticData.GetAllNonAlloc(guests, floorId, false);
            var guests_count = guests.Count;
            for (int guestI = 0; guestI < guests_count; guestI++)
            {
                GuestData.New(guests[guestI].guestId);
            }
            GuestData.Save();

        }

        // If no floor was unlocked, the method returns before saving or resetting touch handling.
        if (unlockedFloors == 0)
        {
            UberLogger.Logger.Log(null, null, LogSeverity.Message, "No floors unlocked - probably at max level (" + ProgressionModel.Instance.currentHotelLevel + ")");
            return;
        }

        UberLogger.Logger.Log(null, null, LogSeverity.Message, "Unlocked floors: " + unlockedFloors);

        UnlockRoomManager.Save();
        HotelManager.Save();

        HotelTouchManager.Instance.Reset();
    }


    public void UnlockAllRooms()
    {
        if (!Assert.IsNotNull(HotelManager.Instance, "HotelManager instance is null"))
            return;

        HotelManager.Instance.CheatUnlockAllRoomsForAvailableFloors();
        UberLogger.Logger.Log(null, null, LogSeverity.Message, "Unlocked all rooms up to (+including) current floor");
    }


    public void UnlockAllGuestDecos()
    {
        var allDeco = new List<DecoStaticData>();
        // Every deco type in static data is unlocked; the logged count is the number of static
        // entries, not the number newly unlocked.
        DecoStaticData.GetAllNonAlloc(allDeco);
        var allDeco_count = allDeco.Count;
        for (var i = 0; i < allDeco_count; ++i)
        {
            DecoInventory.Instance.UnlockGuestDeco(allDeco[i].typeId);
        }

        UberLogger.Logger.Log(null, null, LogSeverity.Message, "Unlocked all guest decos: " + allDeco_count);
    }

    public float TimeScale
    {
        // Write-only property; each assignment is forwarded to TimerManager.Scale.
        set { TimerManager.Instance.Scale(value); }
    }

    public void EvalAppConsoleToggle()
    {
        ToggleAppConsole(showConsoleToggle.isOn);
    }

    public void ToggleAppConsole(bool val)
    {
        var ups = GameObject.Find("UberAppConsole");
        if (null != ups)
        {
            var l = ups.GetComponent<UberLoggerAppWindow>();
            // Turns the on-screen logger window on or off; does nothing when the UberAppConsole
            // object is missing.
            l.enabled = val;
        }
    }

    public void EvalAudioToggle()
    {
        SetAudioToggle(audioToggle.isOn);
        Save();
    }

    void SetAudioToggle(bool val)
    {
        // Stores the flag, applies it to the listener volume and saves.
        isAudioToggled = val;
        SetAudioEnabled(isAudioToggled);
        Save();
    }

    void SetAudioEnabled(bool val)
    {
        // AudioListener.volume is global, so 0 mutes all audio and 1 restores full volume.
        AudioListener.volume = val ? 1f : 0f;
    }

    public void EvalDestroyTutorial()
    {
        SetDestroyTutorial(tutorialToggle.isOn);
    }

    void SetDestroyTutorial(bool val)
    {
        // Turning the toggle off only stores the flag; the tutorial is disposed only when the
        // toggle is switched on.
        isTutorialToggled = val;

        if (isTutorialToggled)
            DisposeTutorial();

        Save();
    }

    public void AddProductsOfAllTypes(int quantity)
    {
        foreach (var product in GameConfig.Instance.products)
        {
            //Only add item if it currently exist in the inventory
            var add = 0 < Inventory.Instance.GetItemQuantity(product.Key);
            if (add)
                Inventory.Instance.AddItem(product.Key, quantity);
        }
    }

    public void AddDecoOfAllTypes(int quantity)
    {
        // Unlike AddProductsOfAllTypes, every deco type receives the quantity whether or not the
        // player owns any.
        var decoTypes = DecoStaticData.GetAll();

        foreach (var decoType in decoTypes)
        {
            DecoInventory.Instance.AddDeco(decoType.typeId, quantity);
        }
    }

    public static void Load()
    {
        // Both static methods pass Instance as the object whose CloudSerialized members are read
        // or written under the CheatsManager file name.
        Persister.Load(CHEATS_MANAGER_FILE_NAME, Instance);
    }

    public static void Save()
    {
        PlayerDataManager.instance.Save(CHEATS_MANAGER_FILE_NAME, Instance);
    }

    public void AddNewTelegram()
    {
        if (null == guestIDInputField)
            return;

        Debug.Log("Add Telegram: " + guestIDInputField.text);
        var newGuestId = -1;
        // A non-numeric ID ends the method after the log line, without generating a telegram.
        var parsed = int.TryParse(guestIDInputField.text, out newGuestId);

        if (!parsed)
            return;

        var decayInterval = ProgressionModel.Instance.GetTelegramDecayInterval();

        TelegramController.Instance.GenerateTelegramForGuest(newGuestId, decayInterval);
    }

    public void GuestCheckOut()
    {
        // Needs both the input field and the hotel manager from Initialize.
        if (null == guestIDInputField || null == hotelManager)
            return;

        Debug.Log("Check Out  " + guestIDInputField.text);

        int guestID = -1;
        var result = int.TryParse(guestIDInputField.text, out guestID);
        if (!result)
        {
            Debug.Log("Guest " + guestIDInputField.text + " is not in the hotel.");
            return;
        }


        hotelManager.ForceGuestCheckOut(guestID);

    }

    public void TakeSnapshot(int slotIndex)
    {
        if (!GameConfig.Instance)
            return;

        var gameLoopGo = GameObject.Find("GameLoop");
        if (!gameLoopGo)
            return;

        var gameLoopComponent = gameLoopGo.GetComponent<GameLoop>();
        if (!gameLoopComponent)
            return;

        // Saves the live game first so the snapshot in that slot reflects the current state; each
        // missing piece checked above makes the call return without effect.
        gameLoopComponent.SaveGame();
        GameConfig.Instance.TakeSnapshot(slotIndex);
    }

    public void LoadSnapshot(int slotIndex)
    {
        if (!GameConfig.Instance)
            return;

        GameConfig.Instance.LoadSnapshot(slotIndex);
    }

    public void AddProduct()
    {
        var outItemID = -1;
        var outItemAmount = 0;
        // AddProduct and AddDecor read the same ID and amount fields and use whatever
        // GetItemIDAndAmount returns.
        GetItemIDAndAmount(out outItemID, out outItemAmount);

        Inventory.Instance.AddItem(outItemID, outItemAmount);
    }

    public void AddDecor()
    {
        var outDecoTypeID = -1;
        var outDecoTypeAmount = 0;
        GetItemIDAndAmount(out outDecoTypeID, out outDecoTypeAmount);

        DecoInventory.Instance.AddDeco(outDecoTypeID, outDecoTypeAmount);
    }

    private void GetItemIDAndAmount(out int itemID, out int itemAmount)
    {
        // These defaults remain when a field is missing: ID -1 and amount 0. A failed int.TryParse
        // sets its out value to 0, so a bad ID yields ID 0 and amount 0, while a bad amount keeps
        // the parsed ID with amount 0.
        itemID = -1;
        itemAmount = 0;

        if (null == itemIDInputField || null == itemAmountInputField)
            return;

        var parsedOK = int.TryParse(itemIDInputField.text, out itemID);
        if (!parsedOK)
        {
            Debug.Log(itemIDInputField.text + " is an invalid product/decor ID.");
            return;
        }

        parsedOK = int.TryParse(itemAmountInputField.text, out itemAmount);
        if (!parsedOK)
        {
            Debug.Log(itemAmountInputField.text + " is an invalid product/decor amount.");
            return;
        }
    }

    public void AddFragment()
    {
        if (null == fragmentGuestIDInputField || null == fragmentAmountInputField)
            return;

        Debug.Log("Add " + fragmentAmountInputField.text + " fragment to  " + fragmentGuestIDInputField.text);

        var guestId = -1;
        var parsedOK = int.TryParse(fragmentGuestIDInputField.text, out guestId);
        if (!parsedOK)
        {
            Debug.Log(fragmentGuestIDInputField.text + "is an invalid guestID");
            return;
        }

        var fragmentAmount = 0;
        parsedOK = int.TryParse(fragmentAmountInputField.text, out fragmentAmount);
        if (!parsedOK)
        {
            Debug.Log(fragmentAmountInputField.text + "is an invalid amount");
            return;
        }

        // An id with no GuestData is logged as a warning and nothing is added.
        var guestData = GuestData.Get(guestId);
        if (guestData == null)
        {
            Debug.LogWarning("Invalid guest id = " + guestId);
            return;
        }

        guestData.AddFragmentInventory(fragmentAmount);
    }

    public void PlayCutScene(Text idField)
    {
        // Int32.Parse throws on non-numeric text, so the cut scene does not start and the panel
        // stays open.
        int cutSceneId = Int32.Parse(idField.text);
        CutSceneManager.StartCutScene(cutSceneId);
        //we never hide this gameobject so we use the panel field to close the cheats manager.
        panel.gameObject.SetActive(false);
    }

    private void UpdateSnapshotButtonText()
    {
    }

    public void OnMysteryRewardFixed()
    {
    }

    public void ToggleShowTelegramTimer()
    {
        // Flips the flag that DebugOnGUI reads in OnGUI; nothing happens when no DebugOnGUI
        // exists.
        if (null == DebugOnGUI.instance)
            return;

        DebugOnGUI.instance.showTelegramTimer = !DebugOnGUI.instance.showTelegramTimer;
    }

    private bool processingSaveData = false;

    public void SendSaveDataToDevEmail()
    {
        if (processingSaveData)
        {
            Debug.LogWarning("Previous save data processing still in progress.");
            return;
        }

        processingSaveData = true;

        string zipFilename = "PlayerData.zip";
        // Compresses the SaveGames/Player folder under the persistent data path into
        // SaveGames/PlayerData.zip, then hands that archive to the native mail binding as a binary
        // attachment.
        string persistPath = Path.Combine(Application.persistentDataPath, "SaveGames");
        string mimeType = "application/octet-stream";
        string playerDataPath = Path.Combine(persistPath, "Player");
        string zipPath = Path.Combine(persistPath, zipFilename);
        ZipUtil.CompressFolder(playerDataPath, zipPath);
        NativeEmailBinding.SendMailWithAttachment(zipPath, mimeType, zipFilename, "savedata@mail.example", "Grand -- PlayerData", "Test");
        processingSaveData = false;
    }
}
