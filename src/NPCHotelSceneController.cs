/*
 * Loads NPC data and rebuilds the hotel floors from it after an optional delay, then waits one
 * frame and raises OnInitializeCompleted.
 */
using System;
using System.Collections;
using UnityEngine;

public class NPCHotelSceneController : MonoBehaviour
{
    public event Action OnInitializeCompleted = () => {};

    public void Initialize(float delay)
    {
        StartCoroutine(InitializeInternal(delay));
    }

    private IEnumerator InitializeInternal(float delay)
    {
        // A zero or negative delay starts at once.
        if (0.0f < delay)
        {
            yield return new WaitForSeconds(delay);
        }

        PlayerDataManager.instance.LoadNPCData();

        HotelManager.Instance.InitializeLevels(true);
        
        yield return null;
        OnInitializeCompleted();
    }
}
