/*
 * Plain value pairing a position with a rotation; assigning it copies both.
 */
using UnityEngine;

public struct SceneAnchorInfo
{
    public Vector3 position;
    public Quaternion rotation;
    
    public SceneAnchorInfo(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }
}
