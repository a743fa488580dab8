/*
 * Holds key bindings for attack, movement, pickup and inventory slots plus camera zoom limits, and
 * at start finds its net-sync components on itself or a parent; no input is read here.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class PlayerControl : MonoBehaviour
{
    [SerializeField]
    private PlayerControlNetSync playerControlNetSync;
    [SerializeField]
    private InventoryEquipmentNetSync inventoryEquipmentNetSync;

    [Header("Attack")]
    [SerializeField]
    private KeyCode keyAttack1;
    [SerializeField]
    private KeyCode keyAttack2;

    [Header("Movement")]
    [SerializeField]
    private KeyCode keyUp;
    [SerializeField]
    private KeyCode keyDown;
    [SerializeField]
    private KeyCode keyRight;
    [SerializeField]
    private KeyCode keyLeft;

    [Header("Pickup")]
    [SerializeField]
    private KeyCode keyPickup;

    [Header("Inventory")]
    [SerializeField]
    private KeyCode keyNum1;
    [SerializeField]
    private KeyCode keyNum2;
    [SerializeField]
    private KeyCode keyNum3;
    [SerializeField]
    private KeyCode keyNum4;


    [Header("Camera")]
    [SerializeField]
    private float camZoomMax = 30;
    [SerializeField]
    private float camZoomMin = 10;

    // Use this for initialization
    void Start () {
        // GetComponentInParent overwrites any Inspector assignment and searches this object first,
        // then its ancestors.
        playerControlNetSync = GetComponentInParent<PlayerControlNetSync>();
        inventoryEquipmentNetSync = GetComponentInParent<InventoryEquipmentNetSync>();

        // Only the control sync is asserted; the inventory sync may stay null.
        Assert.IsNotNull(playerControlNetSync);
    }
}
