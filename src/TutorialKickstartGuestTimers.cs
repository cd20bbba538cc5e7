/*
 * Starts every guest room timer when this component's Start runs.
 */
using UnityEngine;

public class TutorialKickstartGuestTimers : MonoBehaviour {
    void Start() {
        GuestRoom.StartAllGuestTimers();
    }
}
