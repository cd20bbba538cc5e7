/*
 * Holds one read-only record per decoration type. Load reads these records from CSV rows into a
 * static table keyed by type id, and the lookups and filtered lists read from that table. Load
 * also fills a second table that maps prefab name to type id for Paint items, and derives each
 * item's style category from its four style point columns. Style definitions come from a separate
 * CSV through LoadStyleDefinitions into their own table, and GetStyleDefinition falls back to a
 * default struct for ids never loaded. Placement categories map to Unity layer masks by layer
 * name, and each Load must run before its lookups return anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CollectionExtensions;


/// <summary>
/// Define static data for decoration.
/// </summary>
[Serializable]
public class DecoStaticData
{
    // place category
    public enum PlaceCategory :byte {
        Floor = 0,      // grid at floor
        Wall = 1,
        Ceiling = 2,
        Paint = 3,
        Carpet =4,
        /// <summary>
        /// Max equals the count of real categories (5). Invalid (255) is what Load gets when a row
        /// has no surface column, because the default text 'invalid' parses to it
        /// case-insensitively.
        /// </summary>
        Max,
        Invalid = 255,
    }

    /// <summary>
    /// Load stores decorations_categories_id as a plain int without checking it against these
    /// values.
    /// </summary>
    public enum TypeCategory {
        NotUsed = 0,

        Bed = 1,
        Seating = 2,
        Table = 3,
        Lighting = 4,
        Decoration = 5,
        Storage = 6,
        Entertainment = 7,
        Flooring = 8,
        Wallpaper = 9,
        Carpet = 10,
        Ceiling = 11,
        Max,
    }

    public enum RarityType
    {
        NotUsed = 0,
        Common = 1,
        Rare = 2,
        Legendary = 3,
        Max
    }

    /// <summary>
    /// Values 1 to 3 also serve as indexes into the four style point slots, so GetPrimaryStylePoint
    /// reads slot 1 for Style1, and None (0) reads slot 0.
    /// </summary>
    public enum StyleCategory 
    {
        None =0, 
        Style1 = 1,
        Style2 = 2,
        Style3 = 3,
        Max,

        // The style meter's names for the same values.
        Absence = None,
        Feminine = Style1,
        Masculine = Style2,
        Homey = Style3,
    }

    /// <summary>
    /// Builds an all-zero record with empty strings, frameId 1 and four zero style points. Empty
    /// uses it, and since Load never stores a type id of 0 it cannot clash with a loaded entry.
    /// </summary>
    public DecoStaticData()
        : this(
            0,          // typeId 
            0,          // setId
            0,          // styleCategoryId
            0,          // typeCategoryId
            0,          // placeCategoryId
            string.Empty,           // nameTextId
            false,              // canStackOnOther,
            false,              // canStackByOther,
            string.Empty,       // iconName
            string.Empty,           // prefabName
            0,              // softCost
            0,              // premiumCost
            false,              // isInShop
            0,              // unlockPlayerLevel
            0,              // unlockGuestLevel
            0.0f,               // rollPercent
            false,              // unknownFlag
            1,              // frameId
            0,              // decoStarRating
            false,              // isInTutorialBox
            new int[4])     // stylePoints
        { }    

    /// <summary>
    /// Always four slots, one per column style_0 to style_3. The constructor copies into this
    /// array, so the caller's array is not kept by the record.
    /// </summary>
    private int[] m_StylePoints = new int[4];

    /// <summary>
    /// Every property has a private setter, so the values given here stay fixed for the record's
    /// whole life.
    /// </summary>
    public DecoStaticData(int typeId, 
                          int setId, 
                          int styleCategoryId, 
                          int typeCategoryId, 
                          int placeCategoryId, 
                          string nameTextId, 
                          bool canStackOnOther,
                          bool canStackByOther,
                          string iconName, 
                          string prefabName, 
                          int softCost, 
                          int premiumCost, 
                          bool isInShop, 
                          int unlockPlayerLevel, 
                          int unlockGuestLevel, 
                          float rollPercent, 
                          bool unknownFlag, 
                          int frameId, 
                          int decoStarRating, 
                          bool isInTutorialBox, 
                          int[] stylePoints) {
        this.typeId = typeId;
        this.setId = setId;
        this.styleCategoryId = styleCategoryId;
        this.typeCategoryId = typeCategoryId;
        this.placeCategoryId = placeCategoryId;
        this.nameTextId = nameTextId;
        this.canStackOnOther = canStackOnOther;
        this.canStackByOther = canStackByOther;
        this.iconName = iconName;
        this.prefabName = prefabName;
        this.softCost = softCost;
        this.premiumCost = premiumCost;
        this.isInShop = isInShop;
        this.unlockPlayerLevel = unlockPlayerLevel;
        this.unlockGuestLevel = unlockGuestLevel;
        this.rollPercent = rollPercent;
        this.unknownFlag = unknownFlag;
        this.frameId = frameId;
        this.decoStarRating = decoStarRating;
        this.isInTutorialBox = isInTutorialBox;
        // stylePoints must hold at least four elements or Array.Copy throws; any elements past the
        // fourth are ignored.
        const int STYLE_POINTS = 4;
        System.Array.Copy(stylePoints, m_StylePoints, STYLE_POINTS);
    }    

    public int typeId { get; private set; }
    public int setId { get; private set; }
    public int styleCategoryId { get; private set; }        // store as int for quick compare
    public int typeCategoryId { get; private set; }         // store as int for quick compare
    public int placeCategoryId { get; private set; }                // store as int for quick compare 
    public string nameTextId { get; private set; }
    public bool canStackOnOther { get; private set; }
    public bool canStackByOther { get; private set; }
    public string iconName { get; private set; }
    public string prefabName { get; private set; }
    public int softCost { get; private set; }
    public int premiumCost { get; private set; }
    public bool isInShop { get; private set; }
    public int unlockPlayerLevel { get; private set; }
    public int unlockGuestLevel { get; private set; }
    public float rollPercent { get; private set; }
    public bool unknownFlag { get; private set; }
    public int frameId { get; private set; }
    public int decoStarRating { get; private set; }
    public bool isInTutorialBox { get; private set; }

    /// <summary>
    /// Set id bands: 0 is legacy, 1 is generic, and 2 or above is a guest set. A negative id
    /// matches none of the three.
    /// </summary>
    public bool isLegacySet { get { return 0 == setId; } }
    public bool isGenericSet { get { return 1 == setId; } }
    public bool isGuestSet { get { return 1 < setId; } }

    /// <summary>
    /// The alias names Feminine, Masculine and Homey share values with Style1 to Style3, so they
    /// count as styled too. None and out-of-range ids return false.
    /// </summary>
    public bool HasStyle()
    {
        switch ((StyleCategory)styleCategoryId)
        {
            case DecoStaticData.StyleCategory.Style1:
            case DecoStaticData.StyleCategory.Style2:
            case DecoStaticData.StyleCategory.Style3:
                return true;

            default:
                return false;
        }
    }

    public StyleCategory GetStyleCategory()
    {
        return (StyleCategory)styleCategoryId;
    }

    /// <summary>
    /// Uses the style category id as the slot index. Example: points {0,0,5,2} give category 2 in
    /// Load, so this returns 5; category 0 reads slot 0.
    /// </summary>
    public int GetPrimaryStylePoint()
    {
        var index = (int)(styleCategoryId);
        return GetStylePoint(index);
    }

    /// <summary>
    /// A negative index or one of 4 and above returns 0 instead of throwing.
    /// </summary>
    public int GetStylePoint(int index)
    {
        if (0 > index || m_StylePoints.Length <= index)
        {
            return 0;
        }

        return m_StylePoints[index];
    }

    /// <summary>
    /// Narrows the id through byte before the enum cast. Paint, Max and Invalid have no case in the
    /// static overload and give mask 0.
    /// </summary>
    public int GetLayerMask()
    {        
        return GetLayerMask((PlaceCategory)(byte)placeCategoryId);            
    }


    /// <summary>
    /// Filled only by LoadStyleDefinitions and keyed by style id; a later row with the same id
    /// replaces the earlier one.
    /// </summary>
    private static Dictionary<int, StyleDefinition> s_StyleDefinitions = new Dictionary<int, StyleDefinition>();

    /// <summary>
    /// Rows without an id column read as 0 and are kept, so they define style 0; only negative ids
    /// are skipped. A missing color column falls back to the text '#000000'.
    /// </summary>
    public static void LoadStyleDefinitions(string filename)
    {
        const int MINIMUM_STYLEID = 0;
        var rows = CSVReader.ReadRows(filename);
        for (int i = 0, count = rows.Count; i < count; ++i)
        {
            var row = rows[i];
            var id = row.GetAs("id", 0);
            if (id < MINIMUM_STYLEID)
                continue;

            var styleDefinition = new StyleDefinition();
            styleDefinition.id = id;
            styleDefinition.nameKey = row.GetAs("text_key", string.Empty);
            styleDefinition.color = ColorExtensions.FromHex(row.GetAs("color", "#000000"));
            styleDefinition.portraitImageName = row.GetAs("portrait_icon", string.Empty);
            styleDefinition.telegramImageName = row.GetAs("telegram_icon", string.Empty);
            styleDefinition.headerImageName = row.GetAs("header_icon", string.Empty);
            s_StyleDefinitions[id] = styleDefinition;
        }
    }

    /// <summary>
    /// An unknown id yields a default struct: id 0, null strings and an all-zero (transparent
    /// black) Color. It is not the stored entry for style 0.
    /// </summary>
    public static DecoStaticData.StyleDefinition GetStyleDefinition(int id)
    {
        DecoStaticData.StyleDefinition result;
        if (s_StyleDefinitions.TryGetValue(id, out result) == false)
        {
            return new StyleDefinition();
        }

        return result;
    }


    public static DecoStaticData.StyleDefinition GetStyleDefinition(StyleCategory styleCategory)
    {
        return GetStyleDefinition((int)styleCategory);
    }


    /// <summary>
    /// Rows with id 0 or below are skipped, and a repeated id replaces the earlier record. Neither
    /// table is cleared, so a second call adds to or overwrites what is already there.
    /// </summary>
    public static void Load(string filename) {
        var rows = CSVReader.ReadRows(filename);
        for (int i = 0, count = rows.Count; i < count; ++i) {
            var row = rows[i];
            var typeId = row.GetAs("id", 0);
            if(0 >= typeId) {
                continue;
            }

            var setId = row.GetAs("decorations_sets_id", 0);
            var typeCategory = row.GetAs("decorations_categories_id", 0);
            var layoutCategoryText = row.GetAs("surface", "invalid");
            // Enum.Parse ignores case, so 'wall' gives Wall (1). Text matching no PlaceCategory
            // name throws, which stops the load with the earlier rows already stored.
            var layoutCategory = (byte)Enum.Parse(typeof(PlaceCategory), layoutCategoryText, ignoreCase: true);
            var nameTextId = row.GetAs("text_key", string.Empty);
            var canStackOnOther = 0 != row.GetAs("stackable", 0);
            var canStackByOther = 0 != row.GetAs("stack_on", 0);
            var iconName = row.GetAs("icon_name", string.Empty);
            // For Paint items this name also becomes the key in the texture-name table.
            var prefabName = row.GetAs("prefab_name", string.Empty);
            var softCost = row.GetAs("cost_soft_currency1", 0);
            var premiumCost = row.GetAs("cost_premium_currency", 0);
            var isInShop = 0 != row.GetAs("in_shop", 0);
            var unlockPlayerLevel = row.GetAs("unlock_lv", 0);
            var unlockGuestLevel = row.GetAs("unlock_guest_lv", 0);
            var rollPercent = row.GetAsFloat("roll_percent", 0.0f);
            var unknownFlag = 0 != row.GetAs("unknown_flag", 0);
            // frame_id defaults to 1, matching the parameterless constructor.
            var frameId = row.GetAs("frame_id", 1);
            var decoStarRating = row.GetAs("deco_star_rating", 0);       
            var isInTutorialBox = 0 != row.GetAs("In Box", 0);

                // Changing scale point to integer array, and parse the point value to each element to support multiple style
            var stylePoints = new int[]
            {
                row.GetAs("style_0", 0),
                row.GetAs("style_1", 0),
                row.GetAs("style_2", 0),
                row.GetAs("style_3", 0)
            };

            // The category is the first slot holding a positive value. Example: {0,3,7,0} gives 1
            // (Style1) even though slot 2 is larger. All zero or negative values leave 0 (None),
            // and a positive style_0 also gives 0.
            var styleCategoryId = 0;
            for (int j = 0, jMax = stylePoints.Length; jMax > j; ++j)
            {
                if (0 < stylePoints[j])
                {
                    styleCategoryId = j;
                    break;
                }
            }

            var staticData = new DecoStaticData(
                    typeId,
                    setId,
                    styleCategoryId,
                    typeCategory,
                    layoutCategory,
                    nameTextId,
                    canStackOnOther,
                    canStackByOther,
                    iconName,
                    prefabName,
                    softCost,
                    premiumCost,
                    isInShop,
                    unlockPlayerLevel,
                    unlockGuestLevel,
                    rollPercent,
                    unknownFlag,
                    frameId,
                    decoStarRating,
                    isInTutorialBox,
                    stylePoints
                );

            // Stored before the Paint check, so every row with a positive id reaches s_Data
            // whatever its surface.
            s_Data[typeId] = staticData;
            // Only Paint items enter the texture map, and the first type id seen for a prefab name
            // keeps it. Later Paint rows with the same name stay out of the map, though they are
            // still in s_Data.
            if (PlaceCategory.Paint == (PlaceCategory)layoutCategory) {
                if(false == s_TextureNameToIdMapping.ContainsKey(prefabName)) {
                    s_TextureNameToIdMapping.Add(prefabName, typeId);
                }
            }
        }
    }    

    /// <summary>
    /// An unknown id logs a warning and returns null, so callers must check the result before use.
    /// </summary>
    public static DecoStaticData Get(int typeId) {
        DecoStaticData data = null;
        if(false == s_Data.TryGetValue(typeId, out data)) {
            Debug.LogWarning("Invalid type id = " + typeId);
            return null;
        }
        return data;
    }
    
    /// <summary>
    /// Allocates a new list on each call, in the dictionary's enumeration order.
    /// </summary>
    public static List<DecoStaticData> GetAll() {
        var result = s_Data.Values.ToList();
        return result;
    }

    /// <summary>
    /// Appends to outputList without clearing it, so a reused list must be cleared by the caller
    /// first.
    /// </summary>
    public static void GetAllNonAlloc(List<DecoStaticData> outputList) {
        outputList.AddRange(s_Data.Values);
    }

    /// <summary>
    /// Both set id and guest level must match exactly. Results run from lowest to highest soft
    /// cost, and ties keep table order because OrderBy is stable.
    /// </summary>
    public static List<DecoStaticData> GetDecoListForGuestBook(int setId, int unlockGuestLevel) {
        return s_Data.Values.Where(x => setId == x.setId && unlockGuestLevel == x.unlockGuestLevel).OrderBy(x=>x.softCost).ToList();
    }

    /// <summary>
    /// Returns only generic-set items (set id 1) that unlock at exactly this player level, in table
    /// order.
    /// </summary>
    public static List<DecoStaticData> GetDecoListForPlayerLevel(int playerLevel) {
        return s_Data.Values.Where(x => x.isGenericSet && playerLevel == x.unlockPlayerLevel).ToList();
    }

    public static int Count {
        get {
            return s_Data.Count;
        }
    }

    #region Helper static methods
    /// <summary>
    /// Returns the all-zero Color of the default struct when the style was never loaded.
    /// </summary>
    public static Color GetColorForStyle(DecoStaticData.StyleCategory style) {
        return GetStyleDefinition(style).color;
    }
    #endregion

    /// <summary>
    /// An unknown name logs a warning and returns 0. No loaded type id is 0, since Load skips ids
    /// of 0 and below.
    /// </summary>
    public static int GetPaintingTypeIdFromTextureName(string textureName) {
        int id = 0;
        if(false == s_TextureNameToIdMapping.TryGetValue(textureName, out id)) {
            Debug.LogWarning("Invalid texture name = " + textureName);
            return id;
        }
        return id;
    }

    /// <summary>
    /// Scans the map for the first entry with this id. When none matches, FirstOrDefault gives a
    /// default pair whose Key is null.
    /// </summary>
    public static string GetPaintingTextureNameFromTypeId(int typeId) {
        return s_TextureNameToIdMapping.FirstOrDefault(x => x.Value == typeId).Key;
    }

    private static Dictionary<int, DecoStaticData> s_Data = new Dictionary<int, DecoStaticData>();
    /// <summary>
    /// Filled by Load from Paint rows only; maps prefab name to type id.
    /// </summary>
    private static Dictionary<string, int> s_TextureNameToIdMapping = new Dictionary<string, int>();


    /// <summary>
    /// Each case looks up one layer by name. Paint, Max and Invalid fall through with 0, a mask
    /// that selects no layer.
    /// </summary>
    public static int GetLayerMask(PlaceCategory category)
    {
        int layerMask = 0;

        switch (category)
        {
            case PlaceCategory.Floor:
                layerMask = LayerMask.GetMask("deco_grid");
                break;

            case PlaceCategory.Carpet:
                layerMask = LayerMask.GetMask("deco_carpet");
                break;

            case PlaceCategory.Ceiling:				
                layerMask = LayerMask.GetMask("deco_ceil");
                break;

            case PlaceCategory.Wall:      
                layerMask = LayerMask.GetMask("deco_wall");
                break;
        }

        return layerMask;
    }

    

    /// <summary>
    /// A value type, so each GetStyleDefinition call hands back its own copy of the stored fields.
    /// </summary>
    public struct StyleDefinition
    {
        public int id;
        public string nameKey;
        public Color color;
        public string portraitImageName;
        public string telegramImageName;
        public string headerImageName;        
    }

    /// <summary>
    /// Shared placeholder with type id 0; its setters are private, so callers cannot change it.
    /// </summary>
    public static readonly DecoStaticData Empty = new DecoStaticData();

}
