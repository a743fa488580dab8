/*
 * Gives derived character controllers shared helpers that push, teleport or rotate the object's
 * Rigidbody2D, fetching the body on first use so subclasses need no setup call.
 */
using UnityEngine;

public abstract class CharacterControlNetBase : MonoBehaviour
{
    const float MOVESPEED = 1000.0f;
    const float ORIENTSTEP = 0.3f;

    Rigidbody2D RB;

    protected void Move(Vector2 direction)
    {
        if (RB == null) { RB = GetComponent<Rigidbody2D>(); }
        // Force is MOVESPEED times frame time, so at 60 fps one call adds about 16.7 units of
        // force whatever the length of the direction passed in.
        RB.AddForce(direction.normalized * MOVESPEED * Time.deltaTime);
    }

    protected void MoveTo(Vector2 goalPosition)
    {
        if (RB == null) { RB = GetComponent<Rigidbody2D>(); }
        Vector2 direction = goalPosition - RB.position;
        RB.AddForce(direction.normalized * MOVESPEED * Time.deltaTime);
    }

    protected void SnapTo(Vector2 targetPosition)
    {
        if (RB == null) { RB = GetComponent<Rigidbody2D>(); }
        RB.MovePosition(targetPosition);
    }

    protected void lookAt(Vector2 targetPos)
    {
        if (RB == null) { RB = GetComponent<Rigidbody2D>(); }
        Vector2 lookAtDir = targetPos - RB.position;
        float angle = Vector2.SignedAngle(Vector2.right, lookAtDir);
        RB.rotation = angle;
    }

    protected void lookAtStep(Vector2 targetPos)
    {
        if (RB == null) { RB = GetComponent<Rigidbody2D>(); }
        Vector2 lookAtDir = targetPos - RB.position;
        float angle = Vector2.SignedAngle(Vector2.right, lookAtDir);
        // Each call turns 30% of the remaining shortest-way angle, e.g. from 0 toward a target at
        // 90 degrees the body ends at 27.
        RB.rotation = Mathf.LerpAngle(RB.rotation, angle, ORIENTSTEP);
    }
}
