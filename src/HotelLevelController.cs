/*
 * Holds one hotel floor's rooms and roof; HotelManager uses it to list the rooms, reset their
 * unlock state and show or animate the roof on the top floor.
 */
using System.Collections.Generic;
using UnityEngine;

public class HotelLevelController : MonoBehaviour
{
    [SerializeField]
    private Transform m_RoofTransform;
    
    [SerializeField]
    private RoomAdapter[] m_RoomControllers = null;
    
    #region Public methods

    public bool isInitialized { get; private set; }

    public void Initialize()
    {
        isInitialized = true;
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour's Reset in the editor when the component is added or reset.
    /// Rooms without an UnlockRoomManager are skipped.
    /// </summary>
    public void Reset()
    {
        isInitialized = false;
        
        int count = m_RoomControllers.Length;
        for (int i = 0; count > i; ++i)
        {
            UnlockRoomManager unlockRoomManager = m_RoomControllers[i].roomTransform.GetComponent<UnlockRoomManager>();
            if (null == unlockRoomManager)
            {
                continue;
            }
            
            unlockRoomManager.Reset();
        }
    }

    /// <summary>
    /// Clears the list first, so a reused list holds only this floor's rooms.
    /// </summary>
    public void GetAllRoomControllers(List<IRoomController> outputList)
    {
        outputList.Clear();
        outputList.AddRange(m_RoomControllers);
    }
    
    public IRoomController GetRoomController(int index)
    {
        IRoomController result;
        if (m_RoomControllers.TryGetElementAt(index, out result))
        {
            return result;
        }
        UberDebug.LogWarning("Did not find RoomController at index " + index);
        return null;
    }

    public void ShowRoof(bool value, bool withAnimation = false)
    {
        m_RoofTransform.gameObject.SetActive(value);

        if (value)
        {
            Animator animator = m_RoofTransform.GetComponentInChildren<Animator>();
            if (animator)
            {
                AnimatorStateInfo animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
                // Normalized time 0 replays the current state from its start, while 1 jumps to its
                // end so the roof appears already settled.
                float normalizedTime = withAnimation ? 0.0f : 1.0f;
                animator.Play(animatorStateInfo.shortNameHash, 0, normalizedTime);
            }
        }
    }

    #endregion // Public methods
}
