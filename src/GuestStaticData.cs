/*
 * Holds one read-only record per guest plus that guest's per-level records. Load reads them from
 * two row lists into a static table keyed by guest id. Load takes guest rows and level rows
 * together because LoadLevelData attaches each level row to a guest already in the table and drops
 * rows for unknown guests. Level N sits at index N-1 in a per-guest list, and a shared Empty
 * placeholder fills any gap. Static queries filter and sort the table by unlock floor, deco set id
 * or rarity, and a game configuration table turns rarity ids into RarityType names that pick
 * portrait and fragment frame images.
 */
using CollectionExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Stores data of guest.
/// </summary>
[Serializable]
public class GuestStaticData
{
    /// <summary>
    /// GetByDecoSetId returns this when no guest matches. Its id is 0, which Load never stores, and
    /// it holds no levels, so its MaxLevel is 0.
    /// </summary>
    public static readonly GuestStaticData Empty = new GuestStaticData();

    /// <summary>
    /// Chains to the full constructor with zero ids, empty strings and a zero drop percent. Unlike
    /// Load, it leaves rarity and unlockFloor at 0 rather than 1.
    /// </summary>
    public GuestStaticData()
        : this(
            0,                  // guestId
            string.Empty,       // guestNameKey
            string.Empty,       // iconName
            string.Empty,       // prefabName
            string.Empty,       // tutorialImageName
            0,                  // styleId
            string.Empty,       // lobbyImageName
            string.Empty,       // fragmentIconName
            string.Empty,       // portraitImageName
            0.0f,               // fragmentDropPercent
            0,                  // rarity
            0,                  // unlockFloor
            0                   // decoSetId
            )
    { }

    /// <summary>
    /// Level N is stored at index N-1; gaps are filled with GuestLevelStaticData.Empty until
    /// their row arrives.
    /// </summary>
    private List<GuestLevelStaticData> m_LevelData = new List<GuestLevelStaticData>();

    /// <summary>
    /// Initializes a new instance of the <see cref="GuestStaticData"/> class with parameters:
    /// guestId, guestNameKey, iconName, prefabName, tutorialImageName, styleId , lobbyImageName, fragmentIconName, portraitImageName, fragmentDropPercent, rarity, unlockFloor, decoSetId.
    /// </summary>
    /// <param name="guestId">Guest identifier.</param>
    /// <param name="guestNameKey">Guest name key.</param>
    /// <param name="iconName">Icon name.</param>
    /// <param name="prefabName">Prefab name.</param>
    /// <param name="tutorialImageName">Tutorial image name.</param>
    /// <param name="styleId">Style identifier.</param>
    /// <param name="lobbyImageName">Lobby image name.</param>
    /// <param name="fragmentIconName">Fragment icon name.</param>
    /// <param name="portraitImageName">Portrait image name.</param>
    /// <param name="fragmentDropPercent">Fragment drop percent.</param>
    /// <param name="rarity">Rarity.</param>
    /// <param name="unlockFloor">Unlock floor.</param>
    /// <param name="decoSetId">Deco set identifier.</param>
    public GuestStaticData(
        int guestId,
        string guestNameKey,
        string iconName,
        string prefabName,
        string tutorialImageName,
        int styleId,
        string lobbyImageName,
        string fragmentIconName,
        string portraitImageName,
        float fragmentDropPercent,
        int rarity,
        int unlockFloor,
        int decoSetId
        )
    {
        // Level data is not passed in; LoadLevelData fills m_LevelData afterwards by direct field
        // access.
        this.guestId = guestId;
        this.guestNameKey = guestNameKey;
        this.iconName = iconName;
        this.prefabName = prefabName;
        this.tutorialImageName = tutorialImageName;
        this.styleId = styleId;
        this.lobbyImageName = lobbyImageName;
        this.fragmentIconName = fragmentIconName;
        this.portraitImageName = portraitImageName;
        this.fragmentDropPercent = fragmentDropPercent;
        this.rarity = rarity;
        this.unlockFloor = unlockFloor;
        this.decoSetId = decoSetId;
    }

    public int guestId { get; private set; }
    public string guestNameKey { get; private set; }
    public string iconName { get; private set; }
    public string prefabName { get; private set; }
    public string tutorialImageName { get; private set; }
    public int styleId { get; private set; }
    public string lobbyImageName { get; private set; }
    public string fragmentIconName { get; private set; }
    public string portraitImageName { get; private set; }
    public float fragmentDropPercent { get; private set; }
    public int rarity { get; private set; }
    public int unlockFloor { get; private set; }
    public int decoSetId { get; private set; }
    /// <summary>
    /// Counts list slots, gaps included. Example: with only levels 1 and 3 loaded, MaxLevel is 3
    /// and level 2 holds the Empty placeholder.
    /// </summary>
    public int MaxLevel { get { return m_LevelData.Count; } }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current <see cref="GuestStaticData"/>.
    /// </summary>
    /// <returns>A <see cref="System.String"/> that represents the current <see cref="GuestStaticData"/>.</returns>
    public override string ToString() {
        // Includes MaxLevel, so the text shows how many level slots exist so far.
        return string.Format("[GuestStaticData: guestId={0}, guestNameKey={1}, iconName={2}, prefabName={3}, tutorialImageName={4}, styleId={5}, lobbyImageName={6}, fragmentIconName={7}, portraitImageName={8}, fragmentDropPercent={9}, rarity={10}, unlockFloor={11}, decoSetId={12}, MaxLevel={13}]", guestId, guestNameKey, iconName, prefabName, tutorialImageName, styleId, lobbyImageName, fragmentIconName, portraitImageName, fragmentDropPercent, rarity, unlockFloor, decoSetId, MaxLevel);
    }

    /// <summary>
    /// Valid levels run from 1 to MaxLevel; anything else logs a warning and returns null. A gap
    /// level returns GuestLevelStaticData.Empty, not null.
    /// </summary>
    public GuestLevelStaticData GetLevelData(int level) {
        if(0 >= level || m_LevelData.Count < level) {
            Debug.LogWarning("Index out of range = " + level);
            return null;
        }

        return m_LevelData[level - 1];
    }

    public static int Count { get { return s_Data.Count; } }

    /// <summary>
    /// Unlike DecoStaticData.Get, an unknown id returns null without logging a warning.
    /// </summary>
    public static GuestStaticData Get(int guestId)
    {
        GuestStaticData data = null;
        if (false == s_Data.TryGetValue(guestId, out data))
        {
            return null;
        }
        return data;
    }

    /// <summary>
    /// Allocates a new list on each call, in dictionary enumeration order.
    /// </summary>
    public static List<GuestStaticData> GetAll()
    {
        var result = s_Data.Values.ToList();
        return result;
    }

    /// <summary>
    /// Gets all non allocation.
    /// </summary>
    /// <param name="outputList">Output list.</param>
    /// <param name="floor">Floor.</param>
    /// <param name="accumulateFloor">Is floored accumulated. If True the guests unlocked at this floor or below will be added, if false only guest for this floor.</param>
    public static void GetAllNonAlloc(List<GuestStaticData> outputList, int floor = 0, bool accumulateFloor = false) {
        // Clears the list first, so its old contents are lost. A floor of 0 or below returns every
        // guest ordered by unlock floor, with no rarity sort. Any other floor filters by floor and
        // then sorts by raw rarity id, highest first.
        outputList.Clear();
        if(0 >= floor) {
            outputList.AddRange(s_Data.Values.OrderBy(x=>x.unlockFloor));
            return;
        }

        // Example for floor 3: accumulating takes guests unlocking at floors 1, 2 and 3, while the
        // other branch takes only floor 3.
        if(accumulateFloor)
        {
            outputList.AddRange(s_Data.Values.Where(x=>floor >= x.unlockFloor));
        }
        else
        {
            outputList.AddRange(s_Data.Values.Where(x=>floor == x.unlockFloor));
        }

        // Subtracting x from y puts larger rarity ids first, e.g. 4 before 1. List.Sort is
        // unstable, so guests with equal rarity may come out in any order.
        outputList.Sort(delegate(GuestStaticData x, GuestStaticData y)
            {
                return y.rarity - x.rarity;   
            });
    }


    /// <summary>
    /// Unlike GetAllNonAlloc, this ranks by the RarityType read from the config table rather than
    /// the raw id. The order is ascending, so Common comes before Legendary, and ties go to the
    /// lower unlock floor.
    /// </summary>
    public static void GetAllSortedByRarityThenUnlockFloor(out List<GuestStaticData> guestStaticDatas)
    {
        guestStaticDatas = s_Data.Values.ToList();

        guestStaticDatas.Sort(delegate (GuestStaticData guest1, GuestStaticData guest2) 
        {
            // Each comparison reads the config table twice, once per guest, so a sort repeats this
            // lookup many times.
            var rarityType1 = (int)GetRarityTypeByRarityId(guest1.rarity);
            var rarityType2 = (int)GetRarityTypeByRarityId(guest2.rarity);
            var result = rarityType1.CompareTo(rarityType2);

            if (0 == result)
            {
                result = guest1.unlockFloor.CompareTo(guest2.unlockFloor);
            }

            return result;
        });
    }

    /// <summary>
    /// When several guests share a set, the first in dictionary enumeration order wins. No match
    /// logs a warning and returns Empty rather than null.
    /// </summary>
    public static GuestStaticData GetByDecoSetId(int decoSetId)
    {
        var guest = s_Data.Values.Where(x => decoSetId == x.decoSetId).FirstOrDefault();
        if(null == guest)
        {
            Debug.LogWarning("No deco with set id = " + decoSetId);
            return Empty;
        }
        return guest;
    }

    /// <summary>
    /// Only Uncommon, Rare and Legendary have their own names; Common, NotUsed, Max and Invalid all
    /// fall to the common frame.
    /// </summary>
    public static string GetFrameImageNameByRarityType(RarityType type)
    { 
        switch(type)
        {
            case GuestStaticData.RarityType.Uncommon:
                return "icon-portrait_uncommon";

            case GuestStaticData.RarityType.Rare:
                return "icon-portrait_rare";

            case GuestStaticData.RarityType.Legendary:
                return "icon-portrait_legendary";
        }
        return "icon-portrait_common";
    }


    /// <summary>
    /// Same fallback rule as the portrait frame: any type other than Uncommon, Rare or Legendary
    /// gets the common background.
    /// </summary>
    public static string GetBackgroundImageNameByRarityType(RarityType type)
    { 
        switch(type)
        {
            case GuestStaticData.RarityType.Uncommon:
                return "icon-portrait_bg-uncommon";

            case GuestStaticData.RarityType.Rare:
                return "icon-portrait_bg-rare";

            case GuestStaticData.RarityType.Legendary:
                return "icon-portrait_bg-legendary";
        }
        return "icon-portrait_bg-common";
    }


    /// <summary>
    /// Same mapping for fragment frames, with the common name as the fallback.
    /// </summary>
    public static string GetFragmentFrameImageNameByRarityType(RarityType type)
    { 
        switch(type)
        {
            case GuestStaticData.RarityType.Uncommon:
                return "icon-fragment_uncommon";

            case GuestStaticData.RarityType.Rare:
                return "icon-fragment_rare";

            case GuestStaticData.RarityType.Legendary:
                return "icon-fragment_legendary";
        }
        return "icon-fragment_common";
    }

    /// <summary>
    /// Must run after the guest rows are in s_Data. Each row is attached to its guest's list, and
    /// gaps are padded with the shared Empty placeholder.
    /// </summary>
    private static void LoadLevelData(List<Dictionary<string, object>> rows) {
        for(int i = 0, count = rows.Count; i < count; ++i) {
            var row = rows[i];

            var guestId = row.GetAs("guest_id", 0);
            GuestStaticData guest = null;
            // Level rows naming a guest that Load skipped or never saw are dropped with a warning.
            if(false == s_Data.TryGetValue(guestId, out guest)) {
                Debug.LogWarning("Invalid guest id = " + guestId);
                continue;
            }

            // A missing guest_lv column counts as level 1.
            var level = row.GetAs("guest_lv", 1);
            // Missing levels are held as Empty so later levels keep their positions; a late row
            // fills its Empty slot, and a duplicate of a filled level is skipped.
            if(0 >= level || (level <= guest.m_LevelData.Count && false == object.ReferenceEquals(GuestLevelStaticData.Empty, guest.m_LevelData[level - 1]))) {
                Debug.LogWarning("Invalid level = " + level);
                continue;
            }
            // Pads the list so the new level lands at index level-1. Example: with 1 slot and
            // level 3, one Empty is added (Count 2), then the final Add places level 3 at index 2.
            while(guest.m_LevelData.Count + 1 < level) {
                guest.m_LevelData.Add(GuestLevelStaticData.Empty);
            }

            var earningsPerHour = row.GetAsFloat("earnings_per_hour", 0.0f);
            var xpPerMinute = row.GetAsFloat("xp_per_minute", 0.0f);
            var sc1PerMinute = row.GetAsFloat("sc1_per_minute", 0.0f);
            // Star requirements, fragment total, mesh id and multiplier default to 1 when a column
            // is missing, while the per-hour and per-minute rates default to 0.
            var minStarRequirement = row.GetAs("min_star_requirement", 1);
            var maxStarRequirement = row.GetAs("max_star_requirement", 1);
            var fragmentTotalCount = row.GetAs("req_fragment_count", 1);
            // The fc_unlock value is passed as the level's pigmentCount.
            var fragmentCount = row.GetAs("fc_unlock", 1);
            var photoImage = row.GetAs("photo_image", string.Empty);
            var meshId = row.GetAs("mesh_id", 1);
            // Must be nonzero, since photoPiecesTotalCount divides by it. Example: 12 fragments
            // with multiplier 3 give 4 pieces.
            var fragmentMultiplier = row.GetAs("fragment_multiplier", 1);
            var meshOrderString = row.GetAs("mesh_order", string.Empty);
            // format of text "{id;id;id;id;id}"
            // Remove {}
            char[] trimChar = {'\\', '"', '{', '}','\"'};
            // Trim strips any of these characters from both ends only. Example: '{3;1;2}' becomes
            // '3;1;2'.
            meshOrderString = meshOrderString.Trim(trimChar);

            // Split by ;
            char[] splitSymbol = {';'};
            // Empty pieces from doubled or trailing semicolons are dropped, and pieces that fail
            // int.TryParse are skipped. So '{1;x;2}' gives [1, 2], and an empty column gives an
            // empty list.
            string[] splitString = meshOrderString.Split(splitSymbol, StringSplitOptions.RemoveEmptyEntries);
            List<int> order = new List<int>();
            for(int j = 0; j < splitString.Length; j++)
            {
                int getOrder = 0;
                bool success = int.TryParse(splitString[j], out getOrder);
                if(true == success)
                    order.Add(getOrder);
            }
            var bonusCount = row.GetAs("bonus_count", 0);
            var cutsceneId = row.GetAs("cutscene_id", 0);
            
            var levelData = new GuestLevelStaticData(
                guest,
                level,
                earningsPerHour,
                xpPerMinute,
                sc1PerMinute,
                minStarRequirement,
                maxStarRequirement,
                fragmentTotalCount,
                fragmentCount,
                photoImage,
                meshId,
                fragmentMultiplier,                
                order,
                bonusCount,
                cutsceneId
                );

            // A level that fills a gap replaces its Empty slot. Otherwise the padding above leaves
            // Count at level-1, so Add appends at the right index.
            if(level <= guest.m_LevelData.Count)
                guest.m_LevelData[level - 1] = levelData;
            else
                guest.m_LevelData.Add(levelData);
        }
    }

    /// <summary>
    /// Guest rows with id 0 or below are skipped, and a repeated id replaces the earlier guest
    /// along with its levels. Levels load only after all guests, so the order of rows in either
    /// list does not matter.
    /// </summary>
    public static void Load(List<Dictionary<string, object>> rows, List<Dictionary<string, object>> levels) {
        for(int i = 0, count = rows.Count; i < count; ++i) {
            var row = rows[i];
            var guestId = row.GetAs("id", 0);
            if(0 >= guestId) {
                continue;
            }

            var primaryKey = guestId;
            var guestNameKey = row.GetAs("text_name", string.Empty);
            var iconName = row.GetAs("icon", string.Empty);  
            var prefabName = row.GetAs("prefab_name", string.Empty);
            var tutorialImageName = row.GetAs("tutorial_image", string.Empty);
            // preferred_style, guest_rarity and unlock_floor default to 1 when their columns are
            // absent.
            var styleId = row.GetAs("preferred_style", 1);
            var lobbyImageName = row.GetAs("lobby_image", string.Empty);
            var fragmentIconName = row.GetAs("guest_fragment_image", string.Empty);           
            var portraitImageName = row.GetAs("guest_portrait_image", string.Empty);
            var fragmentDropPercent = row.GetAsFloat("fragment_get_percent", 0.0f);
            var rarity = row.GetAs("guest_rarity", 1);
            var unlockFloor = row.GetAs("unlock_floor", 1);
            var decoSetId = row.GetAs("deco_set_id", 0);

            var guestData = new GuestStaticData(
                primaryKey,
                guestNameKey,
                iconName,
                prefabName,
                tutorialImageName,
                styleId,
                lobbyImageName,
                fragmentIconName,
                portraitImageName,
                fragmentDropPercent,
                rarity,
                unlockFloor,
                decoSetId);

            s_Data[guestId] = guestData;
        }

        LoadLevelData(levels);
    }

    public static GuestStaticData.RarityType GetRarityTypeByRarityId(int rarityId)
    {
        // rarityId indexes GameConfig.Instance.guest_rarity. A row without a guest_rarity column
        // yields 'Invalid' and so RarityType.Invalid, while text matching no name makes Enum.Parse
        // throw.
        var typeText = GameConfig.Instance.guest_rarity[rarityId].GetAs("guest_rarity", GuestStaticData.RarityType.Invalid.ToString());
        return ((GuestStaticData.RarityType)Enum.Parse(typeof(GuestStaticData.RarityType), typeText, true));
    }

    /// <summary>
    /// Separate from DecoStaticData.RarityType, which has no Uncommon, so Rare and Legendary carry
    /// different numbers in the two enums.
    /// </summary>
    public enum RarityType
    {
        NotUsed = 0,
        Common = 1,
        Uncommon = 2,
        Rare = 3,
        Legendary = 4,
        Max =5,
        Invalid,
    }
    /// <summary>
    /// Filled only by Load and keyed by guest id; every static query reads from it.
    /// </summary>
    private static Dictionary<int, GuestStaticData> s_Data = new Dictionary<int, GuestStaticData>();
}
