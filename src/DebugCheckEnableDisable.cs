/*
 * Logs the component's type name whenever Unity enables or disables it.
 */
using UnityEngine;

public class DebugCheckEnableDisable : MonoBehaviour {
	void OnEnable() {
		Debug.Log(GetType().Name + " enabled");
	}
	
	void OnDisable() {
		Debug.Log(GetType().Name + " disabled");
	}
}
