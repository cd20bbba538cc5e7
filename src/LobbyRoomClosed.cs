/*
 * Animator state behaviour that invokes a UnityEvent set in the Inspector each time its state is
 * entered; leaving the state does nothing.
 */
using UnityEngine;

public class LobbyRoomClosed : StateMachineBehaviour
{
    [SerializeField]
    public UnityEngine.Events.UnityEvent onStateEntered = null;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        onStateEntered.Invoke();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Intentionally left as no-op
    }
}
