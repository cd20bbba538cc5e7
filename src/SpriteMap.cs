/*
 * Gives SerializableDictionary a concrete int-to-Sprite type with no added members.
 */
using UnityEngine;

[System.Serializable]
public class SpriteMap : SerializableDictionary<int, Sprite>
{

}
