/*
 * Drives an Animator that covers the camera with clouds: enabling the component closes the cover
 * and disabling it opens it again, both through SetCover.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class CameraCloudsController : MonoBehaviour
{
    private Animator m_Animator;
    
    #region MonoBehaviour events
    
    private void Awake()
    {
        m_Animator = GetComponent<Animator>();
    }
    
    private void OnEnable()
    {
        SetCover(true);
    }
    
    private void OnDisable()
    {
        SetCover(false);
    }

    #endregion // MonoBehaviour events

    #region Public methods

    /// <summary>
    /// Resets the opposite trigger first, because an Animator trigger stays set until a transition
    /// consumes it and a stale one could fire right after the new one. Calls made before Awake has
    /// cached the Animator do nothing.
    /// </summary>
    public void SetCover(bool value)
    {
        if (null == m_Animator)
        {
            return;
        }
        
        if (value)
        {
            m_Animator.ResetTrigger("open");
            m_Animator.SetTrigger("close");
        }
        else
        {
            m_Animator.ResetTrigger("close");
            m_Animator.SetTrigger("open");
        }
    }

    #endregion // Public methods
}
