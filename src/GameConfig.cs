/*
 * Loads the game's static data from JSON and CSV resources into dictionaries and static data
 * loaders, and converts soft currency, products and time into premium currency using the loaded
 * shop tables. One scene instance survives scene loads, and Instance finds it by GameObject name.
 * Initialise must run before any table, FTUEKey or conversion method is used, because the FTUE key
 * it reads is appended to most resource paths. It builds the in-game product table, links each
 * product to its ingredients and to the mill that makes it, and then passes the product-to-mill
 * map and mill rows to the static loaders.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using CollectionExtensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

// Read game variables into dictionaries.
public class GameConfig : MonoBehaviour
{
    private const string SAVE_GAME_FILENAME  = "grand";
    /// <summary>
    /// Must match the scene object's name exactly, since Instance locates the component through it.
    /// </summary>
    private const string GAME_CONFIG_GAMEOBJECT_NAME = "GameConfig";

    // To be used in the future when multiple databases are required
    public const string SAVE_DB_INDEX_KEY = "save_db_index";

    // Constant values
    public static float GRID_WIDTH = 0.5f;
    /// <summary>
    /// Also sizes hotel_star_threshold and bounds the loop in ReadHotelStarRatingThresholds.
    /// </summary>
    public static int MAX_HOTEL_STARS = 5;

    // Parameters for game globals
    public int      roomsPerFloor;
    public int      totalFloors;
    public float    minZoom;
    public float    maxZoom;
    public bool     simulateLowFps;
    
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> products;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> mills_base;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> mills_serial;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> mills_parallel;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> mills_head_chef;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> decoration_categories;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> order_slots;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> shop_slots;
    [HideInInspector]
    public List<UnityEngine.Object> decorationItems;
    [HideInInspector]
    public Dictionary<string, int> textureNameToIdMapping;
    
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> guests;
    [HideInInspector]
    public Dictionary<int, List<string>> dialogue = new Dictionary<int, List<string>>();
    [HideInInspector]
    public Dictionary<int, Tuple<int, string, Sprite>> unlockItems;
    [HideInInspector]
    public Dictionary<string, object> settings;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> shop_time_to_pc;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> shop_sc1_to_pc;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> shop_sc2_to_pc;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> orders;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> predefined_orders;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> orders_fixed;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> guest_rarity;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> guest_levels;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> guest_telegrams_tutorial;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> photo_mesh;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> gacha;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> tutorials;
    [HideInInspector]
    public Dictionary<int, Dictionary<string, object>> hint_params;

    // for hotel star ratings
    [HideInInspector]
    public int[] hotel_star_threshold = new int[MAX_HOTEL_STARS];

    /// <summary>
    /// Stays null until Initialise loads it, so FTUEKey throws if read before then.
    /// </summary>
    private static FTUEConfig ftueConfig;
    // Singleton instance of the config
    private static GameConfig instance;
    public static string FTUEKey
    {
        get
        {
            return ftueConfig.key;
        }
        private set { }
    }

    public float decoscrollPopTolerance = 0.04f;
    public float xpValueWeight;
    public float coinsValueWeight;

    public int refreshShopCost;

    /// <summary>
    /// Set only after a full load, so a call that stopped on a missing FTUE config can run again.
    /// </summary>
    private bool initialized = false;

    public static GameConfig Instance
    {
        get
        {
            // Resolved lazily so that callers running before this object's Awake still find it; it
            // logs an error and returns null if the object or the component is absent.
            if (null == instance)
            {
                GameObject go = GameObject.Find(GAME_CONFIG_GAMEOBJECT_NAME);

                if (null == go)
                {
                    Debug.LogError("No GameObject called GameConfig found in scene.");
                    return null;
                }

                instance = go.GetComponent<GameConfig>();

                if (null == instance)
                {
                    Debug.LogError("No GameConfig component found in scene. Critical error.");
                    return null;
                }
            }

            return instance;
        }
    }

    void Awake()
    {
        // Keeps the first instance; any later copy destroys its own GameObject.
        if (null != instance && this != instance)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        DontDestroyOnLoad(gameObject);
    }

    public void Initialise()
    {
        // Set before the initialized check, so repeat calls still reapply the frame rate cap.
        Application.targetFrameRate = 60;

        if (simulateLowFps)
        {
        }

        if (initialized)
        {
            return;
        }

        // The FTUE config loads first because its key is appended to most CSV paths below.
        const string path = "JSON/ftue";
        var content = (TextAsset)Resources.Load(path);
        ftueConfig = JsonConvert.DeserializeObject<FTUEConfig>(content.text);
        if (ftueConfig == null)
        {
            Debug.LogError("Missing FTUE config, the show can't go on.");
            return;
        }

        Debug.Log("FTUE key is " + FTUEKey);

        // Settings load before the weights and shop cost are read from them; the second arguments
        // are the defaults passed to those lookups.
        settings = CSVReader.ReadAsKVPMap("CSV/settings" + FTUEKey);
        tutorials = CSVReader.Read("CSV/tutorials" + FTUEKey);
        hint_params = CSVReader.Read("CSV/hints_params" + FTUEKey);

        xpValueWeight = settings.GetAsFloat("xp_value_weight", 0f);
        coinsValueWeight = settings.GetAsFloat("soft_currency1_value_weight", 0f);

        refreshShopCost = settings.GetAs("shop_refresh_cost_premium_currency", 100);

        PlayerLevelStaticData.Load("player_level" + FTUEKey);
        
        CreateProductsWithIngredientsCollection();
        
        CreateGuests();

        // Unlock item text comes from TextManager.Instance, so that manager must be usable at this
        // point.
        CreateUnlockItems();

        guest_rarity = CSVReader.Read("CSV/guests_rarity" + FTUEKey);
        guest_levels = CSVReader.Read("CSV/guest_level" + FTUEKey);
        
        // Photo mesh, shop conversion, gacha and decoration category tables take no FTUE suffix,
        // so every FTUE variant shares them.
        photo_mesh = CSVReader.Read("CSV/photo_mesh");
        
        shop_time_to_pc = CSVReader.Read("CSV/shop_time_to_pc");
        shop_sc1_to_pc = CSVReader.Read("CSV/shop_sc1_to_pc");
        shop_sc2_to_pc = CSVReader.Read("CSV/shop_sc2_to_pc");
        gacha = CSVReader.Read("CSV/gacha");

        orders = CSVReader.Read("CSV/orders" + FTUEKey);
        predefined_orders = CSVReader.Read("CSV/orders_tutorial" + FTUEKey);
        orders_fixed = CSVReader.Read("CSV/orders_fixed" + FTUEKey);
        order_slots = CSVReader.Read("CSV/order_slots" + FTUEKey);

        decoration_categories = CSVReader.Read("CSV/decorations_categories");
        guest_telegrams_tutorial = CSVReader.Read("CSV/guest_telegrams_tutorial" + FTUEKey);

        var rooms = CSVReader.ReadRows("guest_rooms" + FTUEKey);
        RoomStaticData.Load(rooms);

        ReadHotelStarRatingThresholds();

        var csvDialogue = CSVReader.Read("CSV/dialogue_copy_en");
        // Appends each row's dialogue text to its guest's list in the order the rows are
        // enumerated, creating the list on that guest's first row.
        foreach (var pair in csvDialogue)
        {
            int guest_id = pair.Value.GetAs("guest_id", 0);
            List<string> dialogues = null;
            if (!dialogue.TryGetValue(guest_id, out dialogues))
            {
                dialogue[guest_id] = dialogues = new List<string>();
            }
            dialogues.Add(pair.Value.GetAs("dialogue", string.Empty));
        }
        
        // Load furniture
        DeserializeFurniture();

        initialized = true;
    }

    private void CreateUnlockItems()
    {
        var csvUnlockItems = CSVReader.Read("CSV/unlock_items");

        unlockItems = new Dictionary<int, Tuple<int, string, Sprite>>();

        foreach (var item in csvUnlockItems)
        {
            var text = TextManager.Instance.GetText(item.Value.GetAs("text_key", string.Empty));
            var icon = Resources.Load<Sprite>(item.Value.GetAs("icon", string.Empty));
            // Add throws on a repeated key, which cannot occur here because the keys come from one
            // dictionary.
            unlockItems.Add(item.Key, new Tuple<int, string, Sprite>(item.Key, text, icon));
        }
    }

    private void CreateGuests()
    {
        // Guests are kept both as this keyed table and as raw rows, which go to GuestStaticData
        // together with the guest level rows.
        guests = CSVReader.Read("CSV/guests" + FTUEKey);

        var rowsGuests = CSVReader.ReadRows("guests" + FTUEKey);
        var rowsGuestLevels = CSVReader.ReadRows("guest_level" + FTUEKey);
        GuestStaticData.Load(rowsGuests, rowsGuestLevels);
    }

    private void DeserializeFurniture()
    {
        DecoStaticData.LoadStyleDefinitions("styles");
        DecoStaticData.Load("decorations" + FTUEKey);
    }
 
    public void TakeSnapshot(int DBIndex)
    {
        Debug.LogWarning("Not implemented.");
    }

    public void LoadSnapshot(int DBIndex)
    {
        Debug.LogWarning("Not implemented.");
    }

    private void CreateProductsWithIngredientsCollection()
    {
        // Every product row, in game or not, goes to ProductStaticData; only the in_game subset
        // becomes products.
        var csvProducts = CSVReader.Read("CSV/products" + FTUEKey);

        mills_base = CSVReader.Read("CSV/mills_base" + FTUEKey);
        mills_serial = CSVReader.Read("CSV/mills_serial" + FTUEKey);
        mills_parallel = CSVReader.Read("CSV/mills_parallel" + FTUEKey);

        ProductStaticData.Load(csvProducts.Values.ToList());

        // Collects, for each product, the unique id of the mill that makes it. The base, serial
        // and parallel passes below fill it, and it goes to ProductStaticData once complete.
        Dictionary<int, uint> productId2smID = new Dictionary<int, uint>();

        // Do a transfer of in-game items
        products = csvProducts.Where(pair =>
            {
                return pair.Value.GetAs("in_game", 0) == 1;
            }).ToDictionary(pair => pair.Key, pair => pair.Value);
        
        // Create the sub dictionary of products and at the same time provide product icons that were fetched from resources
        foreach (var pair1 in products)
        {
            // Create a subdictionary of the sub dictionary that contains products.
            Dictionary<Dictionary<string, object>, int> sub = new Dictionary<Dictionary<string, object>, int>();
            // Every in-game product gets this map, even one with no ingredients; its keys are
            // ingredient rows, not ids.
            pair1.Value["products"] = sub;

            // Register recipes for bases
            int isBase = pair1.Value.GetAs("is_base", 0);
            if (0 == isBase)
            {
                pair1.Value["is_base"] = false;
            }
            else
            {
                pair1.Value["is_base"] = true;
                pair1.Value["source"] = "name_village_house_1";
                productId2smID[pair1.Key] = MillStaticData.MakeUniqueId(MillStaticData.Category.Base, 1);
            }

            // Get the icons
            var productIcon = pair1.Value.GetAs("icon", string.Empty);
            // The icon path string is replaced by the loaded Sprite, or by null when blank, so
            // later readers find a Sprite under icon.
            if (productIcon != string.Empty)
            {
                pair1.Value["icon"] = Resources.Load<Sprite>(productIcon);
            }
            else
            {
                pair1.Value["icon"] = null;
            }

            // Create a sub dictionary for the sub dictionary
            // For each product, there are 4 possible ingredients
            for (int i = 0; i < 4; i++)
            {
                // Reads columns ingredient1 to ingredient4 with matching _qty columns, where an id
                // of 0 marks an empty slot. For example, ingredient2 = 7 with ingredient2_qty = 3
                // adds products[7] mapped to 3.
                string propName = "ingredient" + (i + 1);
                int ingredientFromProd = pair1.Value.GetAs(propName, 0);
                if (ingredientFromProd == 0)
                {
                    continue;
                }
                
                int ingredientQtyFromProd = pair1.Value.GetAs(propName + "_qty", 0);

                // An ingredient id that is not an in-game product makes the indexer throw, and a
                // repeated ingredient makes Add throw; either way that slot is skipped.
                try
                {
                    // basically product[ingrnum_th_ingredient] = qty_of_ingredient
                    sub.Add(products[ingredientFromProd], ingredientQtyFromProd);
                }
                catch (Exception)
                {
                }
            }
        }

        // At this point, we have the complete products table.
        // Insert in the ingredient2source
        foreach(var pair in mills_serial)
        {
            // Each mill names up to five products, in product1 to product5.
            for (int i = 0; i < 5; i++)
            {
                string propName = string.Format("product{0}", i + 1);
                int productId = pair.Value.GetAs(propName, 0);
                if (productId == 0)
                {
                    continue;
                }

                // Products not in game are cleared in the mill row itself, so MillStaticData.Load
                // later sees 0 there.
                if(!products.ContainsKey(productId))
                {
                    pair.Value[propName] = 0;
                    continue;
                }

                // If the mill row has no text_key, the indexer throws before the mill id is
                // recorded, and the product keeps its earlier source.
                try
                {
                    products[productId]["source"] = pair.Value["text_key"];
                    productId2smID[productId] = MillStaticData.MakeUniqueId(MillStaticData.Category.Serial, pair.Key);
                }
                catch (Exception)
                {
                }
            }
        }
        
        // Runs after the serial pass, so a product listed by both a serial and a parallel mill
        // ends up with the parallel mill's source and id. Base products listed by a mill are
        // overwritten the same way.
        foreach(var pair in mills_parallel)
        {
            for (int i = 0; i < 5; i++)
            {
                string propName = string.Format("product{0}", i + 1);
                int productId = pair.Value.GetAs(propName, 0);
                if (productId == 0)
                {
                    continue;
                }

                if(!products.ContainsKey(productId))
                {
                    Debug.Log("Product id " + productId + " is not ingame. Removing");
                    pair.Value[propName] = 0;
                    continue;
                }

                try
                {
                    products[productId]["source"] = pair.Value["text_key"];
                    productId2smID[productId] = MillStaticData.MakeUniqueId(MillStaticData.Category.Parallel, pair.Key);
                }
                catch (Exception)
                {
                }
            }
        }

        // Head chef mills are only stored here and take no part in the product-to-mill map.
        mills_head_chef = CSVReader.Read("CSV/mills_headchef" + FTUEKey);
        // Called after both passes so the map is complete.
        ProductStaticData.LoadMillMap(productId2smID);
        MillStaticData.Load(MillStaticData.Category.Base, mills_base.Values.ToList());
        MillStaticData.Load(MillStaticData.Category.Parallel, mills_parallel.Values.ToList());
        MillStaticData.Load(MillStaticData.Category.Serial, mills_serial.Values.ToList());
    }

    /// <summary>
    /// Splits an amount across conversion tiers, walking row keys from the row count down to 1.
    /// Each tier above 1 converts only whole multiples of its soft_currency_amt, at
    /// cost_premium_currency each, and passes the rest down; tier 1 converts the remainder
    /// proportionally and rounds. Example: tier 2 is 1000 for 10 and tier 1 is 100 for 2, so 2550
    /// gives 2 x 10 = 20 with 550 left, then 5.5 x 2 = 11, for a total of 31. Rows with a
    /// non-positive divisor and missing keys are skipped.
    /// </summary>
    public int ConvertSoftCurrencyToPremiumCurrency(Dictionary<int, Dictionary<string, object>> conversionTable, int amount)
    {
        int resultPC = 0;

        // Assumes keys run from 1 to Count; a key above Count is never visited.
        int highestIndex = conversionTable.Count;
        for (int i = highestIndex; i >= 1; --i)
        {
            var row = null as Dictionary<string, object>;
            if (!conversionTable.TryGetValue(i, out row))
            {
                continue;
            }

            int divisor = row.GetAs("soft_currency_amt" , 0);
            if (0 >= divisor)
            {
                Debug.LogWarning("Invalid divisor value = " + divisor);
                continue;
            }

            var softCurrencyPrice = row.GetAs("cost_premium_currency", 0);

            float x = ((float)amount / (float)divisor);
            int x1 = (int)x;
            int sc2ToPC = 0;
            if (1 == i) // Calculate the remainder value instead of just rounding down
            {
                sc2ToPC = Mathf.RoundToInt(x * (float)softCurrencyPrice);
                amount = 0;
            }
            else
            {
                sc2ToPC = x1 * softCurrencyPrice;
                amount -= x1 * divisor;
            }

            resultPC += sc2ToPC;
            // Stops once nothing is left to convert.
            if (0 >= amount)
            {
                break;
            }
        }

        // Never returns less than 1, so an amount of zero still costs 1.
        return Mathf.Max(resultPC, 1);
    }

    public int ConvertSoftCurrency1ToPremiumCurrency(int amount)
    {
        return ConvertSoftCurrencyToPremiumCurrency(shop_sc1_to_pc, amount);
    }

    public int ConvertSoftCurrency2ToPremiumCurrency(int amount)
    {
        return ConvertSoftCurrencyToPremiumCurrency(shop_sc2_to_pc, amount);
    }

    public int ConvertProductToPremiumCurrency(int productTypeId, int quantity)
    {
        // Throws for an id that is not an in-game product.
        var productRow = products[productTypeId];
        int productValue = productRow.GetAs("value", 0);
        int productValueMinute = settings.GetAs("product_value_minute", 0);
        // A missing or non-positive product_value_minute returns 0 instead of being divided by.
        if (0 >= productValueMinute)
        {
            return 0;
        }

        // Divides value by the per-minute value, rounds up to whole minutes, then converts to
        // seconds: value 250 at 100 per minute gives 2.5, so 3 minutes or 180 seconds. The
        // single-unit price is multiplied by quantity, not recomputed for the total time.
        int timeInSeconds = Mathf.CeilToInt((float)productValue / (float)productValueMinute) * 60;
        return ConvertTimeSecondsToPremiumCurrency(timeInSeconds) * quantity;
    }

    /// <summary>
    /// Scans rows 1 to Count in ascending key order and prices the first row whose min_time to
    /// max_time range contains the seconds. The price lies on a straight line from (min_time,
    /// min_cost) to (max_time, max_cost), rounded up. The last row also accepts any time above its
    /// max_time, extending its line. Times below every matching minimum fall through and return 0.
    /// </summary>
    public int ConvertTimeSecondsToPremiumCurrency(int seconds)
    {
        int highestIndex = shop_time_to_pc.Count;
        for (int i = 1; i <= highestIndex; ++i)
        {
            var row = null as Dictionary<string, object>;
            if (!shop_time_to_pc.TryGetValue(i, out row))
            {
                continue;
            }

            int minTime = row.GetAs("min_time", 0);
            int maxTime = row.GetAs("max_time", 0);
            int minCost = row.GetAs("min_cost_premium_currency", 0);
            int maxCost = row.GetAs("max_cost_premium_currency", 0);

            bool isLastRow = i == highestIndex;

            // Refer to the design docs for how the linear equation works
            if (minTime <= seconds && (maxTime >= seconds || isLastRow))
            {
                // Example: a row from 60 to 3600 seconds costing 1 to 50 gives a slope of 49/3540,
                // about 0.0138, and an offset of about 0.17, so 180 seconds gives about 2.66,
                // rounded up to 3.
                int deltaTime = maxTime - minTime;
                // A zero-width matching row stops the search entirely, so the warning below fires
                // and 0 is returned even if a later row would match.
                if (deltaTime == 0)
                {
                    break;
                }

                int deltaCost = maxCost - minCost;
                float m = (float)deltaCost / (float)deltaTime;
                float c = minCost - m * minTime;
                return Mathf.CeilToInt(m * seconds + c);
            }
        }

        Debug.LogWarning("Missing row data for time = " + seconds);
        return 0;
    }

    private void ReadHotelStarRatingThresholds()
    {
        var row = CSVReader.ReadAsKVPMap("CSV/hotel_star_ratings" + FTUEKey);
        for (int i = 0; i < MAX_HOTEL_STARS; ++i)
        {
            // Star n reads the column named n, from 1 to MAX_HOTEL_STARS; a missing column leaves
            // 0.
            this.hotel_star_threshold[i] = row.GetAs("" + (i + 1), 0);
        }
    }

    // Get the unlockable player level for specific page id in mills head chef.
    public int GetHeadChefPageUnlockablePlayerLevel(int pageId)
    {
        // An unknown page defaults to level 1.
        if(!mills_head_chef.ContainsKey(pageId))
        {
            Debug.Log("mills head chef has no id=" + pageId);
            return 1;
        }

        var data = mills_head_chef[pageId];
        int playerLevelToUnlock = data.GetAs("unlock_level", 1);
        return playerLevelToUnlock;
    }

    // Get the unlock cost for specific page id in mills head chef.
    public int GetHeadChefPageUnlockCost(int pageId)
    {
        // An unknown page costs 0.
        if(!mills_head_chef.ContainsKey(pageId))
        {
            Debug.Log("mills head chef has no id=" + pageId);
            return 0;
        }

        var data = mills_head_chef[pageId];
        int price = data.GetAs("unlock_cost_soft_currency1", 0);
        return price;
    }

    // Retrieves the highest page number player is able to unlock based on their current level.
    public int GetHighestUnlockablePageSectionForPlayerLevel()
    {
        // Requires ProgressionModel.Instance to be ready.
        int currentPlayerLevel = ProgressionModel.Instance.currentLevel;

        // Checks head chef pages 1 to 0xE. It returns the page before the first page whose unlock
        // level is above the player's level, and falls back to 0xE when a page is missing.
        for(int i = 1; i <= 0xE; ++i)
        {
            if(!mills_head_chef.ContainsKey(i))
            {
                Debug.Log("mills head chef has no id=" + i);
                return 0xE;
            }

            int playerLevelRequirement = GetHeadChefPageUnlockablePlayerLevel(i);
            if(playerLevelRequirement > currentPlayerLevel)
            {
                // Example: with pages needing levels 1, 5 and 10 and the player at level 6, the
                // loop stops at page 3 and returns 2. A player below page 1's level still gets 1.
                return Mathf.Max(i - 1, 1);
            }
        }

        return 0xE; // This case shouldn't be achieved
    }

    /// <summary>
    /// Editor helper that logs the names of every active GameObject on the wall layer.
    /// </summary>
    [Button]
    public void FindGOWithLayer()
    {
        // Holds a layer index, the form GameObject.layer uses. NameToLayer gives -1 when no such
        // layer exists, and then nothing matches.
        int layermask = LayerMask.NameToLayer("wall");
    
        var allGOs = GameObject.FindObjectsOfType<GameObject>();

        var sb = new StringBuilder();
        var len = allGOs.Length;
        for(int i=0;i<len;i++)
        {
            if(allGOs[i].layer == layermask)
            {
                sb.Append(allGOs[i].name + ",");
            }
        }

        Debug.LogWarning("wall layer objs = " + sb);
    }
}
