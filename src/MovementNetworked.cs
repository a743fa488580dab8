/*
 * Drives a networked Rigidbody2D: the owning side applies force movement and aim rotation, then
 * snapshots position, velocity and rotation sendRate times per second. A host sends snapshots
 * straight to clients by RPC; a non-host local player sends them to the server by command, which
 * applies and rebroadcasts them. Non-owners set position and velocity directly and hand rotation
 * to an InterpolatorRB, which the owner destroys at start because it never receives snapshots.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MovementNetworked : NetworkBehaviour
{
    [SerializeField]
    private Rigidbody2D RB;
    [SerializeField]
    private InterpolatorRB snapShotInterpolator;

    [Header("Movement")]
    [SerializeField]
    [SyncVar]
    private float movementSpeed = 500;
    [SerializeField]
    [SyncVar]
    [Tooltip("Character cant move when frozen")]
    private bool freezeMovement = false;

    [Header("Orient")]
    [SerializeField]
    [SyncVar]
    private float orientStepRatio = 0.3f;
    [SerializeField]
    [SyncVar]
    [Tooltip("Character cant move when frozen")]
    private bool freezeOrient = false;

    private Vector2 dof = Vector2.right;

    [Header("SnapShot")]
    [SerializeField]
    private int sendRate = 4;
    float time_to_send = 0;

    bool isSynchronizing = true;

    [Header("Debug")]
    [SerializeField]
    private bool debugOn = false;
    [SerializeField]
    private Color debugColorPosition = Color.red;
    [SerializeField]
    private Color debugColorRotation = Color.blue;

    public void Move(Vector2 direction)
    {
        if (!hasAuthority || freezeMovement)
        {
            return;
        }
        // Direction is normalized so diagonal input pushes no harder; e.g. movementSpeed 500 at
        // deltaTime 0.02 gives a force of magnitude 10.
        RB.AddForce(direction.normalized * movementSpeed * Time.deltaTime);
    }

    public void MoveTo(Vector2 goalPosition)
    {
        if (!hasAuthority || freezeMovement)
        {
            return;
        }
        // Only the direction to the goal matters, so the force does not shrink as the body nears
        // the goal.
        Vector2 direction = goalPosition - RB.position;
        RB.AddForce(direction.normalized * movementSpeed * Time.deltaTime);
    }

    public void SnapTo(Vector2 targetPosition)
    {
        if (!isLocalPlayer)
        {
            return;
        }
        RB.MovePosition(targetPosition);
    }

    public void lookAt(Vector2 targetPos){
        if(freezeOrient){
            return;
        }
        dof = (targetPos - RB.position);
        // SignedAngle from +x gives degrees counter-clockwise positive, matching Rigidbody2D
        // rotation; e.g. a target straight above gives 90.
        float angle = Vector2.SignedAngle(Vector2.right, dof);
        RB.rotation = angle;
    }

    public void lookAtStep(Vector2 targetPos){
        if (freezeOrient)
        {
            return;
        }
        dof = (targetPos - RB.position);
        float angle = Vector2.SignedAngle(Vector2.right, dof);
        // Closes orientStepRatio of the shortest angular gap per call; at 0.3 a 90 degree gap
        // turns 27 degrees, leaving 63.
        RB.rotation = Mathf.LerpAngle(RB.rotation, angle, orientStepRatio);
    }

    public void setFreezeMovement(bool setFreeze)
    {
        freezeMovement = setFreeze;
    }
    public void setFreezeOrient(bool setFreeze)
    {
        freezeOrient = setFreeze;
    }
    public void setFreeze(bool setFreeze)
    {
        freezeMovement = setFreeze;
        freezeOrient   = setFreeze;
    }

    // Use this for initialization
    void Start()
    {
        if(hasAuthority){
            // The owner is the snapshot source and never interpolates, so its interpolator is
            // removed.
            Destroy(snapShotInterpolator);
        } else {
            
        }
    }

    void FixedUpdate(){
        if (isSynchronizing && hasAuthority)
        {
            if (isServer)
            {
                // send position to all clients.
                // use sendRate to reduce traffic.
                if (Time.realtimeSinceStartup > time_to_send)
                {
                    // Schedules the next send; sendRate 4 gives one snapshot every 0.25 s of real
                    // time.
                    time_to_send = Time.realtimeSinceStartup + 1.0f / sendRate;
                    Rpc_sendSnapShot(RB.position, RB.velocity, RB.rotation);
                }
            }
            else if (isLocalPlayer)
            {
                // send position to server using a command.
                // use sendRate to reduce traffic.
                if (Time.realtimeSinceStartup > time_to_send)
                {
                    time_to_send = Time.realtimeSinceStartup + 1.0f / sendRate;
                    Cmd_sendSnapShot(RB.position, RB.velocity, RB.rotation);
                }
            }

            debug(RB.position, RB.rotation);
        }
    }

    public void stopSync(){
        isSynchronizing = false;
        if(!hasAuthority){
            // Disabling the interpolator halts rotation easing on non-owners so they hold their
            // last state.
            snapShotInterpolator.enabled = false;
        }
    }
    public void startSync(){
        isSynchronizing = true;
        if(!hasAuthority){
            snapShotInterpolator.enabled = true;
        }
    }


    //NetSync
    [Command(channel = 2)]
    public void Cmd_sendSnapShot(Vector2 position, Vector2 velocity, float rotation)
    {
        // Runs on the server: applies the client's snapshot to the server copy, then rebroadcasts
        // it; the owning client skips that RPC through its authority check.
        RB.MovePosition(position);
        RB.velocity = velocity;
        snapShotInterpolator.interpolateToRotation(rotation);
        Rpc_sendSnapShot(position, velocity, rotation);
        debug(position, rotation);
    }
    [ClientRpc(channel = 2)]
    void Rpc_sendSnapShot(Vector2 position, Vector2 velocity, float rotation)
    {
        if (hasAuthority)
        {
            return;
        }
        RB.MovePosition(position);
        RB.velocity = velocity;
        snapShotInterpolator.interpolateToRotation(rotation);
        debug(position, rotation);
    }
    void debug(Vector2 position, float rotation)
    {
        if (!debugOn)
        {
            return;
        }
        // Debug shapes last one send interval, so each is replaced as the next snapshot is drawn.
        float time = 1.0f / sendRate;
        float angleRadian = (rotation * Mathf.PI) / 180;
        DebugDraw.DrawEllipse(position, 2f, debugColorPosition, time);
        Debug.DrawLine(position, (new Vector2(Mathf.Cos(angleRadian), Mathf.Sin(angleRadian)).normalized) * 3f + position, debugColorRotation, time);
    }
}
