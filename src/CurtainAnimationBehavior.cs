/*
 * When the animator leaves this state, hides the first SkinnedMeshRenderer found on its object or
 * children.
 */
using UnityEngine;

public class CurtainAnimationBehavior : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
    }
}
