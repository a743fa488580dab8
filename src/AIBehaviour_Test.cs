/*
 * Each animator state update, looks up the AIController on the animated object and sends its
 * movement component toward the mouse cursor's world position.
 */
using UnityEngine;

public class AIBehaviour_Test : StateMachineBehaviour
{
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AIController aiController = animator.GetComponent<AIController>();

        MovementNetworked movement = aiController.getMovement();
        movement.MoveTo(Camera.main.ScreenToWorldPoint(Input.mousePosition));
    }
}
