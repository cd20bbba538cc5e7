/*
 * Holds a single string key and has no behaviour of its own.
 */
using CollectionExtensions;

using UnityEngine;

internal class FTUEConfig
{
    public string key;
}
