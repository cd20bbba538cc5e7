/*
 * Holds product definitions in a shared dictionary keyed by typeId. Load builds each product from
 * a row, with up to MAX_RECIPE ingredient slots. LoadMillMap then sets the mill unique id on
 * products already loaded, so it has to run after Load. Get, GetAllBaseProducts and GetRecipesList
 * read the loaded state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CollectionExtensions;

[Serializable]
public class ProductStaticData {
    private static Dictionary<int, ProductStaticData> s_Data = new Dictionary<int, ProductStaticData>();
    public const int MAX_RECIPE = 4;

    /// <summary>
    /// An empty slot is the default (0, 0); HasValue needs both the id and the quantity to be
    /// positive.
    /// </summary>
    public struct Recipe {
        public int typeId;
        public int quantity;

        public bool HasValue {
            get { return 0 < typeId && 0 < quantity; }
        }
    }

    /// <summary>
    /// Slot j holds the ingredient{j+1} columns. Skipped columns leave gaps: if ingredient1 is
    /// missing and ingredient2 is present, slot 0 is empty and slot 1 is filled.
    /// </summary>
    private Recipe[] m_Recipes = new Recipe[MAX_RECIPE];

    public ProductStaticData(
        int typeId,
        int unlockLevel,
        int timeSeconds,
        int xpReward,
        string iconName,
        string nameKey,
        bool isBase,
        bool inGame) {

        this.typeId = typeId;
        this.unlockLevel = unlockLevel;
        this.timeSeconds = timeSeconds;
        this.xpReward = xpReward;
        this.iconName = iconName;
        this.nameKey = nameKey;
        this.isBase = isBase;
        this.inGame = inGame;
    }

    public int typeId { get; private set; }

    public int unlockLevel { get; private set; }

    public int timeSeconds { get; private set; }

    public int xpReward { get; private set; }

    public string iconName { get; private set; }

    public string nameKey { get; private set; }

    public bool isBase { get; private set; }

    public bool inGame { get; private set; }

    /// <summary>
    /// Stays 0 until LoadMillMap finds this product's typeId in its map.
    /// </summary>
    public uint millUniqueId { get; private set; }

    /// <summary>
    /// Appends only the filled slots, in slot order, without clearing output.
    /// </summary>
    public void GetRecipesList(List<Recipe> output) {
        output.AddRange(m_Recipes.Where(r => r.HasValue));
    }

    /// <summary>
    /// On a miss it logs and returns null.
    /// </summary>
    public static ProductStaticData Get(int typeId) {
        ProductStaticData data = null;
        if (!s_Data.TryGetValue(typeId, out data)) {
            Debug.LogWarning("Invalid product type id = " + typeId);
            return null;
        }
        
        return data;
    }

    /// <summary>
    /// Appends every product loaded with a nonzero is_base, in dictionary order.
    /// </summary>
    public static void GetAllBaseProducts(List<ProductStaticData> output) {
        var result = s_Data.Values.Where(x => x.isBase);
        output.AddRange(result);
    }

    /// <summary>
    /// A product missing from map is logged and keeps its current millUniqueId, which is 0 if it
    /// was never set. Map keys with no loaded product are ignored.
    /// </summary>
    public static void LoadMillMap(Dictionary<int, uint> map) {
        foreach (var kv in s_Data) {
            var entry = kv.Value;
            uint millUid = 0;
            if(!map.TryGetValue(entry.typeId, out millUid)) {
                Debug.LogWarning(string.Format("Product id = {0} does not have mill type id.", entry.typeId));
                continue;
            }

            entry.millUniqueId = millUid;
        }
    }

    /// <summary>
    /// Rows whose id is not positive are skipped, and is_base and in_game count as true when
    /// nonzero. A repeated id replaces the earlier product with a new object whose millUniqueId is
    /// back to 0 until LoadMillMap runs again.
    /// </summary>
    public static void Load(List<Dictionary<string, object>> rows) {
        for (int i = 0, n = rows.Count; n > i; ++i) {
            var rec = rows[i];
            int id = rec.GetAs("id", 0);
            if (0 >= id)
                continue;

            int unlockLevel = rec.GetAs("unlock_level", 1);
            int timeSeconds = rec.GetAs("time", 0);
            int xpReward = rec.GetAs("collection_xp", 0);
            string iconName = rec.GetAs("icon", string.Empty);
            string nameKey = rec.GetAs("text_key", string.Empty);
            bool isBase = rec.GetAs("is_base", 0) != 0;
            bool inGame = rec.GetAs("in_game", 0) != 0;

            ProductStaticData data = new ProductStaticData(id, unlockLevel, timeSeconds, xpReward, iconName, nameKey, isBase, inGame);
            for (int j = 0; MAX_RECIPE > j; ++j) {
                string idKey = "ingredient" + (j + 1);
                string qtyKey = idKey + "_qty";

                Recipe recipe;
                recipe.typeId = rec.GetAs(idKey, 0);
                recipe.quantity = rec.GetAs(qtyKey, 0);

                if (0 >= recipe.typeId || 0 >= recipe.quantity) {
                    continue;
                }

                data.m_Recipes[j] = recipe;
            }

            s_Data[id] = data;
        }
    }
}
