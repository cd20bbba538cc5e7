using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores data of guest per level.
/// </summary>
public class GuestLevelStaticData
{
    /// <summary>
    /// Shared placeholder used for missing or out-of-order level rows; every field is left at its
    /// default, including fragmentMultiplier 0.
    /// </summary>
    public static GuestLevelStaticData Empty = new GuestLevelStaticData();

    /// <summary>
    /// default constructor for null interface GuestLevelStaticData.
    /// </summary>
    public GuestLevelStaticData()
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="GuestLevelStaticData"/> class with parameters;
    /// guest,                           level ,                   earningsPerHour,        xpPerMinute,        sc1PerMinute, 
    /// minStarRequirement,              maxStarRequirement,          fragmentTotalCount,      pigmentCount,
    /// photoImageName,                          meshId,                      fragmentMultiplier, 
    /// photoOrder, bonusCount, cutsceneId
    /// </summary>
    /// <param name="guest">Guest.</param>
    /// <param name="level">Level.</param>
    /// <param name="earningsPerHour">Earnings per hour.</param>
    /// <param name="xpPerMinute">Xp per minute.</param>
    /// <param name="sc1PerMinute">Sc1 per minute.</param>
    /// <param name="minStarRequirement">Minimum star requirement.</param>
    /// <param name="maxStarRequirement">Max star requirement.</param>
    /// <param name="fragmentTotalCount">Fragment total count.</param>
    /// <param name="pigmentCount">Pigment count.</param>
    /// <param name="photoImageName">Photo image name.</param>
    /// <param name="meshId">Mesh identifier.</param>
    /// <param name="fragmentMultiplier">Fragment multiplier.</param>
    /// <param name="photoOrder">Photo order.</param>
    /// <param name="bonusCount">Bonus count.</param>
    /// <param name="cutsceneId">Cutscene identifier.</param>
    public GuestLevelStaticData(
        GuestStaticData guest, 
        int level, 
        float earningsPerHour, 
        float xpPerMinute, 
        float sc1PerMinute, 
        int minStarRequirement, 
        int maxStarRequirement, 
        int fragmentTotalCount, 
        int pigmentCount,
        string photoImageName, 
        int meshId, 
        int fragmentMultiplier,
        List<int> photoOrder,
        int bonusCount,
        int cutsceneId
        ) {
        this.guest = guest;
        this.level = level;
        this.earningsPerHour = earningsPerHour;
        this.xpPerMinute = xpPerMinute;
        this.sc1PerMinute = sc1PerMinute;
        this.minStarRequirement = minStarRequirement;
        this.maxStarRequirement = maxStarRequirement;
        this.fragmentTotalCount = fragmentTotalCount;
        this.pigmentCount = pigmentCount;
        this.photoImageName = photoImageName;
        this.meshId = meshId;
        this.fragmentMultiplier = fragmentMultiplier;
        // The list is stored by reference, not copied.
        this.photoOrder = photoOrder;
        this.bonusCount = bonusCount;
        this.cutsceneId = cutsceneId;
    }

    public GuestStaticData guest { get; private set; }
    public int level { get; private set; }
    public float earningsPerHour { get; private set; }
    public float xpPerMinute { get; private set; }
    public float sc1PerMinute { get; private set; }
    public int minStarRequirement { get; private set; }
    public int maxStarRequirement { get; private set; }
    public int fragmentTotalCount { get; private set; }
    public int pigmentCount { get; private set; }
    public string photoImageName { get; private set; }
    public int meshId { get; private set; }
    public int fragmentMultiplier { get; private set; }
    /// <summary>
    /// Integer division, e.g. 10 fragments with multiplier 3 gives 3 pieces; a multiplier of 0, as
    /// on Empty, throws DivideByZeroException.
    /// </summary>
    public int photoPiecesTotalCount { get { return fragmentTotalCount / fragmentMultiplier; } }
    public List<int> photoOrder { get; private set; }
    public int bonusCount { get; private set; }
    public int cutsceneId {get;private set;}

}
