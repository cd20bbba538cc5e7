/*
 * Describes one placed decoration: its instance id, type id, room id, position, orientation,
 * direction and flip flag. A static dictionary of entries keyed by int is created by StaticInit,
 * dropped by StaticClean and searched by room in GetAllDecoForRoomId. CreateDefault builds a
 * zeroed entry that carries only a type and a room.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class DecoData {
    /// <summary>
    /// JsonProperty lets Json.NET set these ids through their private setters when the
    /// JsonConstructor is used.
    /// </summary>
    [JsonProperty] public int instanceId { get; private set; }
    
    private int m_TypeId;
    [JsonProperty] public int typeId {
        get { return m_TypeId; }
        private set { m_TypeId = value; }
    }
    
    [JsonProperty] public int roomId { get; private set; }
    
    private static System.Collections.Generic.Dictionary<int, DecoData> s_Data = null;

    public Vector3 position { get; set; }
    public OrientationType orientation { get; set; }
    public Direction direction { get; set; }
    public bool flipped { get; set; }

    /// <summary>
    /// Initializes the DecoData dictionary as a singleton.
    /// </summary>
    [StaticInit(100)]
    public static void StaticInit() {
        if (null == s_Data) {
            s_Data = new System.Collections.Generic.Dictionary<int, DecoData>();
        }
    }

    /// <summary>
    /// Chains to the full constructor with all-zero values, so properties that the JSON leaves out
    /// stay at zero, position (0,0,0), orientation Down and not flipped.
    /// </summary>
    [JsonConstructor]
    private DecoData() : this(0, 0, 0, Vector3.zero, 0, false) { }
    
    public DecoData(int instanceId, int typeId, int roomId, Vector3 position, int orientation)
        : this(instanceId, typeId, roomId, position, orientation, false) { }

    /// <summary>
    /// The single orientation integer fills both OrientationType and Direction; for example, 1
    /// gives orientation Right.
    /// </summary>
    public DecoData(int instanceId, int typeId, int roomId, Vector3 position, int orientation, bool flipped) {
        this.instanceId = instanceId;
        this.typeId = typeId;
        this.roomId = roomId;
        this.position = position;
        this.orientation = (OrientationType) orientation;
        this.direction = (Direction)orientation;
        this.flipped = flipped;
    }

    public override string ToString() {
        return string.Format("[DecoData: instanceId={0}, typeId={1}, roomId={2}, position={3}, orientation={4}]", 
                             instanceId, 
                             typeId,
                             roomId,
                             position,
                             orientation);
    }

    /// <summary>
    /// Each read builds a new instance, so CreateDefault can set fields on it without touching any
    /// other caller's copy.
    /// </summary>
    public static DecoData Empty { get { return new DecoData(); } }

    /// <summary>
    /// Scans every stored entry and keeps those whose roomId matches; s_Data must have been created
    /// by StaticInit first.
    /// </summary>
    public static System.Collections.Generic.List<DecoData> GetAllDecoForRoomId(int roomId) {
        return s_Data.Select(e => e.Value)
                     .Where(d => roomId == d.roomId)
                     .ToList();
    }

	public static DecoData CreateDefault(int typeId, int roomId) {
		var newData = Empty;
		newData.typeId = typeId;
		newData.roomId = roomId;
		return newData;
	}

    /// <summary>
    /// When reloading the game
    /// </summary>
    [StaticClean]
    public static void StaticClean() {
        s_Data = null;
    }

    public enum OrientationType
    {
        Down    =   0,
        Right   =   1,
        Up      =   2,
        Left    =   3,
        Max     =   4,
        Invalid =   255
    }
}
