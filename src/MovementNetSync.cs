/*
 * Moves a character and shares its motion through a SnapShotNetSync. The authority instance faces
 * the mouse, pushes the body from local keys and writes the keys, position, velocity and facing
 * angle to the send buffer. Every other instance reads those values back: it jumps to a newly
 * received position and velocity, eases toward the received angle, and keeps applying force from
 * the received keys between snapshots. A server instance also copies what it received into its own
 * send buffer.
 */
using UnityEngine;

public class MovementNetSync : MonoBehaviour
{
    [Header("Inputs")]
    [SerializeField] KeyCode keyUp;
    [SerializeField] KeyCode keyDown;
    [SerializeField] KeyCode keyRight;
    [SerializeField] KeyCode keyLeft;
    [Header("Debug")]
    [SerializeField] bool debugOn = true;

    [SerializeField] Vector2 debug_velocity;
    /// <summary>
    /// Fraction of the remaining rotation covered per frame on non-authority instances.
    /// </summary>
    [SerializeField] float orientInterpolateRatio = 0.3f;

    Rigidbody2D RB;
    SnapShotNetSync netSync;

    Quaternion prevLerpRotation;

    const float MOVESPEED = 1000.0f;

    /// <summary>
    /// Last applied snapshot values; because they start at zero, a first snapshot at the origin
    /// with no velocity is not applied.
    /// </summary>
    Vector2 snapShotPosition_prev = Vector2.zero;
    Vector2 snapShotVelocity_prev = Vector2.zero;

    void Awake()
    {
        RB = GetComponent<Rigidbody2D>();
        netSync = GetComponent<SnapShotNetSync>();
        prevLerpRotation = transform.rotation;
    }

    // Update is called once per frame
    void Update()
    {
        if (netSync.hasAuthority)
        {
            // Mouse position relative to the character; the cast drops z.
            Vector2 mousePos2D = (Vector2)(Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position);
            // Degrees from the +x axis, e.g. a mouse straight above gives 90 and straight left
            // gives 180.
            float targetOrientAngle = Vector2.SignedAngle(Vector2.right, mousePos2D);
            transform.rotation = Quaternion.AngleAxis(targetOrientAngle, Vector3.forward);

            moveByInputs(
                Input.GetKey(keyUp),
                Input.GetKey(keyDown),
                Input.GetKey(keyLeft),
                Input.GetKey(keyRight)
                );

            // Speeds under 0.01 (0.0001 squared) are sent as zero.
            Vector2 velocity = RB.velocity.sqrMagnitude > 0.0001f ? RB.velocity : Vector2.zero;

            // update send buf
            netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Up] = Input.GetKey(keyUp);
            netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Down] = Input.GetKey(keyDown);
            netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Left] = Input.GetKey(keyLeft);
            netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Right] = Input.GetKey(keyRight);
            netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Pos_X] = RB.position.x;
            netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Pos_Y] = RB.position.y;
            netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Vel_X] = velocity.x;
            netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Vel_Y] = velocity.y;
            netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Angle] = targetOrientAngle;
            debug_velocity = velocity;
        }
        else
        {

            if (netSync.isServer)
            {
                // The server relays the owner's values so that clients receiving its snapshot get
                // them.
                netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Up] = netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Up];
                netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Down] = netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Down];
                netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Left] = netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Left];
                netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Right] = netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Right];
                netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Pos_X] = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Pos_X];
                netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Pos_Y] = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Pos_Y];
                netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Vel_X] = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Vel_X];
                netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Vel_Y] = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Vel_Y];
                netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Movement_Angle] = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Angle];
            }

            Vector2 serverPosition;
            serverPosition.x = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Pos_X];
            serverPosition.y = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Pos_Y];
            Vector2 serverVelocity;
            serverVelocity.x = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Vel_X];
            serverVelocity.y = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Vel_Y];
            float serverAngle = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Movement_Angle];
            // The body is reset only when a new snapshot arrives; on other frames local physics
            // carries it on from the last one.
            if (serverPosition != snapShotPosition_prev || serverVelocity != snapShotVelocity_prev)
            {
                RB.MovePosition(serverPosition);
                RB.velocity = serverVelocity;
                snapShotPosition_prev = serverPosition;
                snapShotVelocity_prev = serverVelocity;

            }

            // Eases toward the received facing each frame, e.g. with 0.3 a 100-degree gap shrinks
            // to about 70 after one frame.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.AngleAxis(serverAngle, Vector3.forward), orientInterpolateRatio);

            // Received keys drive the same force locally, so motion continues between snapshots.
            moveByInputs(
                netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Up],
                netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Down],
                netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Left],
                netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Right]
            );
        }

    }

    private void moveByInputs(bool up, bool down, bool left, bool right)
    {
        // Movement
        Vector2 direction = Vector2.zero;
        // Opposite keys cancel, e.g. up plus down gives zero.
        direction += Vector2.up * (up ? 1 : 0);
        direction += Vector2.down * (down ? 1 : 0);
        direction += Vector2.left * (left ? 1 : 0);
        direction += Vector2.right * (right ? 1 : 0);
        if (direction != Vector2.zero)
        {
            // Normalising keeps diagonal speed equal to straight speed, e.g. up plus right becomes
            // about (0.71, 0.71); a zero vector is skipped.
            direction.Normalize();
        }

        if (RB == null) { RB = GetComponent<Rigidbody2D>(); }
        // Force is MOVESPEED scaled by frame time, about 16.7 at 60 fps.
        RB.AddForce(direction.normalized * MOVESPEED * Time.deltaTime);
    }

    protected void orientToward(Vector2 targetPos)
    {
        // Sets the body's angle at once so its +x axis points at the target.
        if (RB == null) { RB = GetComponent<Rigidbody2D>(); }
        Vector2 lookAtDir = targetPos - RB.position;
        float angle = Vector2.SignedAngle(Vector2.right, lookAtDir);
        RB.rotation = angle;
    }

}
