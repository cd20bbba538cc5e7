/*
    The model; a serializable dictionary of facts that comprise the game's current state
*/

using Newtonsoft.Json;
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Context
{
    /// <summary>
    /// Strings and booleans share this dictionary, because addFact(string, bool) stores booleans as
    /// the strings "true" and "false". Numbers are kept in numberFacts, so one key can exist in
    /// both dictionaries with unrelated values.
    /// </summary>
    [Persister.CloudSerialized] public Dictionary<string, string> facts = new Dictionary<string, string>();
    [Persister.CloudSerialized] public Dictionary<string, double> numberFacts = new Dictionary<string, double>();
    public Transform cameraTarget;
    [JsonIgnore] public bool debugMode {get; set;}

	public Context ()
	{
		facts = new Dictionary<string, string>();
        numberFacts = new Dictionary<string, double>();
    }

    public void Reset() {
        facts.Clear();
        numberFacts.Clear();
    }

    /// <summary>
    /// A key that starts with "%" looks up the fact without the prefix and passes the stored value
    /// through TextManager. For example, "%greeting" reads facts["greeting"] and returns its
    /// localized text. A missing key returns null.
    /// </summary>
    public string getFactAsString(string key)
    {
        string actualkey, modifier;
        getActualKey(key, out actualkey, out modifier);

        string value;
        if(facts.TryGetValue(actualkey, out value)) {
            return modifier == "%" ? TextManager.Instance.GetText(value) : value;
        }
        
        return null;
    }

    public bool getFactAsBool(string key)
    {
        // A missing fact, or any stored value other than exactly "true", reads as false.
        return getFactAsString(key) == "true";
    }

    public bool FactExistsAsNumber(string key) {
        return numberFacts.ContainsKey(key);
    }

    public double getFactAsNumber(string key) {
        // The indexer throws KeyNotFoundException for an absent key, so callers should check
        // FactExistsAsNumber first.
        return numberFacts[key];
    }

    public void addFact(string key, string value) {
		facts[key]= value;
    }

	public void addFact(string key, bool value)
	{
		addFact(key, value ? "true" : "false");
	}

	public void addFact(string key, double value) {
        numberFacts[key] = value;
    }

    public void removeFact(string key) {
        // This removes only from facts. A number fact with the same key stays in numberFacts.
        facts.Remove(key);
    }

    public void trace(string s) {
        if(debugMode)
            Debug.Log(s);
    }

    private void getActualKey(string key, out string actualkey, out string modifier) {
        actualkey = key;
        modifier = null;
        if(key.StartsWith("%")) {
            // TrimStart strips every leading '%', so "%%name" also resolves to "name".
            actualkey = key.TrimStart(new char[]{'%'});
            modifier = "%";
        }
    }
}
