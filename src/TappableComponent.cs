using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Add this script to a game object to make it tappable.
/// 
/// Note: Currently it only works with 3D games objects because of
/// the way how raycasts are can be performed. If used on a 2D
/// game object, a 3D collider must be used to make it tappable.
/// </summary>
[RequireComponent(typeof(Collider))]
public class TappableComponent : MonoBehaviour, ITappableGameObject
{
    [System.Serializable]
    private class UnityEventWithGameObjectArg : UnityEvent<GameObject> { }

    [SerializeField]
    private UnityEventWithGameObjectArg m_OnTappedEvent;

    // Cache for 3D colliders
    private Collider m_Collider;

    /// <summary>
    /// Gets tap priority from object's distance to the camera.
    /// </summary>
    public int priority
    {
        // Nearer objects get higher priority; for example z = 2.5 gives -250 and z = 0.4 gives
        // -40, and the fraction below 0.01 is truncated away.
        get { return -((int)(this.transform.position.z * 100f)); }
    }

    private void Awake()
    {
        // Cache colliders
        m_Collider = GetComponent<Collider>();
    }

    private void Start()
    {
        // Registration waits for Start so HotelTouchManager can have set its Instance in its own
        // Awake; if there is no instance, the object is never tappable.
        RegisterToHotelTouchManager();
    }

    /// <summary>
    /// Registers this tappable to HotelTouchManager.
    /// </summary>
    private void RegisterToHotelTouchManager()
    {
        if (null == HotelTouchManager.Instance)
        {
            return;
        }

        HotelTouchManager.Instance.AddTappable(this);
    }

    /// <summary>
    /// Performs a raycast operation on this game object.
    /// </summary>
    public bool Raycast(Ray ray)
    {
        // Not tappable 3D colliders found
        if (null == m_Collider)
        {
            return false;
        }

        // Cast ray on 3D collider
        RaycastHit hitInfo;
        // Collider.Raycast tests only this collider, so other objects in front of it don't block
        // the hit; ordering comes from priority.
        bool didHit = m_Collider.Raycast(ray, out hitInfo, Mathf.Infinity);
        return didHit;
    }

    /// <summary>
    /// Invoked when this game object was tapped.
    /// </summary>
    public void Tap()
    {
        // Invoke unity event
        if (null == m_OnTappedEvent)
        {
            return;
        }
        // Listeners receive this game object, so one handler can serve several tappables.
        m_OnTappedEvent.Invoke(this.gameObject);
    }

    /// <summary>
    /// Returns the game object that this component is attached to.
    /// </summary>
    GameObject ITappableGameObject.gameObject
    {
        get { return this.gameObject; }
    }
}
