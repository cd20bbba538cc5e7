using System;
using System.Collections.Generic;

/// <summary>
/// A Dictionary that can be a serialized field (SpriteMap) and that Json.NET saves as a plain
/// dictionary.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
