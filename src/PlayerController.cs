/*
 * Reads local input each frame and turns it into calls on a movement component and an inventory:
 * the body faces the mouse's world position, four direction keys form a unit move direction,
 * single key presses pick up, drop or use items, and the scroll wheel zooms the orthographic main
 * camera within limits. At start this transform is handed to the main camera's Attachmentment
 * through SetAttachment.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerController : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField]
    private KeyCode keyUp;
    [SerializeField]
    private KeyCode keyDown;
    [SerializeField]
    private KeyCode keyRight;
    [SerializeField]
    private KeyCode keyLeft;
    [SerializeField]
    [Tooltip("Move/Rotate")]
    private MovementNetworked movement;

    [Header("Inventory")]
    [SerializeField]
    private KeyCode keyPickUp;
    [SerializeField]
    private KeyCode keyDrop;
    [SerializeField]
    private KeyCode keyMouseLeft;
    [SerializeField]
    [Tooltip("Pickup/Drop items")]
    private InventoryNetworked inventory;

    [Header("Camera")]
    [SerializeField]
    private float camZoomMax = 30;
    [SerializeField]
    private float camZoomMin = 10;
    private Camera cam = null;

    void Start()
    {
        cam = Camera.main;
        cam.GetComponent<Attachmentment>().SetAttachment(transform);
    }
	
	// Update is called once per frame
	void Update () {
        movement.lookAt(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        Vector2 direction = Vector2.zero;
        if (Input.GetKey(keyUp))
        {
            direction += Vector2.up;
        }
        if (Input.GetKey(keyDown))
        {
            direction += Vector2.down;
        }
        if (Input.GetKey(keyLeft))
        {
            direction += Vector2.left;
        }
        if (Input.GetKey(keyRight))
        {
            direction += Vector2.right;
        }
        if (direction != Vector2.zero)
        {
            // Opposing keys cancel to zero, which is passed on as is; up plus right (1,1) becomes
            // about (0.707, 0.707).
            direction.Normalize();
        }
        movement.Move(direction);

        if (Input.GetKeyDown(keyPickUp))
        {
            inventory.pickUpNearBy();
        }
        if(Input.GetKeyDown(keyDrop)){
            inventory.dropCurrentItem();
        }
        if (Input.GetKeyDown(keyMouseLeft))
        {
            inventory.useItem();
        }

        if (cam != null)
        {
            // Scrolling up lowers orthographicSize to zoom in; e.g. size 12 with a scroll of 5
            // gives 7, clamped to 10.
            cam.orthographicSize = Mathf.Clamp(cam.orthographicSize - Input.mouseScrollDelta.y, camZoomMin, camZoomMax);
        }
	}
}
