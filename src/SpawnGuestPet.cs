/*
 * Creates one instance of petPrefab when this object starts and destroys that instance when this
 * object is destroyed.
 */
using UnityEngine;

public class SpawnGuestPet : MonoBehaviour
{
    public GameObject petPrefab;
    private GameObject instance = null;
    
	// Use this for initialization
	void Start()
    {
        instance = GameObject.Instantiate(petPrefab) as GameObject;
    }
	
    void OnDestroy()
    {
        GameObject.Destroy(instance);
    }
}
