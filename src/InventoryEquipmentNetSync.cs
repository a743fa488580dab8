/*
 * Keeps a four-slot weapon inventory in step across the network through the snapshot buffers of a
 * SnapShotNetSync on the same object. The authority instance writes its use and drop key states
 * and its chosen slot. The server detects key presses, fills or empties slots, and publishes the
 * slot objects with their bullet counts. Other instances copy the slots from the received buffer,
 * and every frame each held weapon is given this inventory as its user.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class InventoryEquipmentNetSync : MonoBehaviour
{
    [Header("Use")]
    [SerializeField] KeyCode keyUse;
    [SerializeField] KeyCode keyDrop;
    [SerializeField] LayerMask pickupLayerMask;

    const float PICKUP_RADIUS = 2.0f;

    [Header("Inventory")]
    [SerializeField] KeyCode keyNum1;
    [SerializeField] KeyCode keyNum2;

    [SerializeField] KeyCode keyNum3;
    [SerializeField] KeyCode keyNum4;
    /// <summary>
    /// One-based: values 1 to 4 map to slots[0] to slots[3].
    /// </summary>
    [SerializeField] int _activeSlotIndex = 1;

    /// <summary>
    /// Exactly four entries are required, because the sync code addresses indices 0 to 3 directly;
    /// null marks an empty slot.
    /// </summary>
    [SerializeField] List<GameObject> slots = new List<GameObject> { null, null, null, null };

    [Tooltip("Where is guns parented under? Default character base transform")]
    [SerializeField] Transform slotParentTransform;
    SnapShotNetSync netSync;

    /// <summary>
    /// Received key states from the previous frame on the server, so a press is acted on once
    /// rather than on every frame the key is held.
    /// </summary>
    private bool prevKeyUse = false;
    private bool prevKeyDrop = false;
    private float prevServerBroadcastTime = 0;
    private float prevLocalPlayerTime = 0;
    GameObject prevActiveWeapon = null;

    private void Awake()
    {
        Assert.IsTrue(slots.Count == 4);
        netSync = GetComponent<SnapShotNetSync>();
        if (slotParentTransform == null) { Debug.LogWarning("slotParentTransform is not defined, fallback to base transform"); slotParentTransform = transform; }
    }

    void Update()
    {
        bool clientReady = prevServerBroadcastTime < netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.ServerTime];
        prevServerBroadcastTime = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.ServerTime];

        bool latestLocalTime = prevLocalPlayerTime < netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.LocalPlayerTime];
        prevLocalPlayerTime = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.LocalPlayerTime];

        // ==== SEND PICK LOGIC ====
        if (netSync.hasAuthority)
        {
            netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Use] = Input.GetKey(keyUse);
        }
        if (netSync.isServer)
        {
            // The server repeats the key state it received so that others reading its snapshot see
            // it too.
            netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Use] = 
                netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Use];

            // Rising edge: true only on the first frame the received key is down after being up,
            // e.g. a key held for ten frames picks up once.
            bool readyToPick = !prevKeyUse && netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Use];
            if (readyToPick)
            {
                prevKeyUse = true;
                // Only one collider is returned, so with several pickups in range just one is
                // considered.
                Collider2D overlaps = Physics2D.OverlapCircle(transform.position, PICKUP_RADIUS, pickupLayerMask);
                if (overlaps != null)
                {
                    Assert.IsNotNull(overlaps.GetComponent<UnityEngine.Networking.NetworkIdentity>());
                    // An item already held is ignored; otherwise it goes into the first empty
                    // slot, and with all four slots full nothing happens.
                    if (!slots.Contains(overlaps.gameObject))
                    {
                        for (int i = 0; i < slots.Count; ++i)
                        {
                            if (slots[i] == null)
                            {
                                slots[i] = overlaps.gameObject;

                                break;
                            }
                        }
                    }
                }
            }
            prevKeyUse = netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Use];
        }

        // ==== SEND DROP LOGIC ====
        if (netSync.hasAuthority)
        {
            netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Drop] = Input.GetKey(keyDrop);
        }
        if (netSync.isServer)
        {
            netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Key_Drop] =
                netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Drop];

            // Same press detection as pickup; the slot cleared is the active one, e.g. active
            // index 3 clears slots[2], and an already empty slot stays empty.
            bool readyToDrop = !prevKeyDrop && netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Drop];
            if (readyToDrop)
            {
                prevKeyDrop = true;
                slots[_activeSlotIndex - 1] = null;
            }
            prevKeyDrop = netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Key_Drop];
        }

        // ==== SYNC SLOT LIST ====
        if (!netSync.isServer)
        {
            // Non-server instances take the whole slot list from the last received snapshot each
            // frame, overwriting any local change.
            slots[0] = netSync.receiveBuf_snapShot_go[(int)eSnapShot_gameObject.Inventory_Slot1];
            slots[1] = netSync.receiveBuf_snapShot_go[(int)eSnapShot_gameObject.Inventory_Slot2];
            slots[2] = netSync.receiveBuf_snapShot_go[(int)eSnapShot_gameObject.Inventory_Slot3];
            slots[3] = netSync.receiveBuf_snapShot_go[(int)eSnapShot_gameObject.Inventory_Slot4];
        }
        else
        {
            // server
            netSync.sendBuf_snapShot_go[(int)eSnapShot_gameObject.Inventory_Slot1] = slots[0];
            netSync.sendBuf_snapShot_go[(int)eSnapShot_gameObject.Inventory_Slot2] = slots[1];
            netSync.sendBuf_snapShot_go[(int)eSnapShot_gameObject.Inventory_Slot3] = slots[2];
            netSync.sendBuf_snapShot_go[(int)eSnapShot_gameObject.Inventory_Slot4] = slots[3];
            // Each slot's bullet count is sent alongside it, with -1 standing for an empty slot; a
            // held object must carry GunNew.
            netSync.sendBuf_snapShot_i[(int)eSnapShot_int.Inventory_Slot1_Bullet] = 
                slots[0] != null ? slots[0].GetComponent<GunNew>().bullet : -1 ;
            netSync.sendBuf_snapShot_i[(int)eSnapShot_int.Inventory_Slot2_Bullet] =
                slots[1] != null ? slots[1].GetComponent<GunNew>().bullet : -1;
            netSync.sendBuf_snapShot_i[(int)eSnapShot_int.Inventory_Slot3_Bullet] =
                slots[2] != null ? slots[2].GetComponent<GunNew>().bullet : -1;
            netSync.sendBuf_snapShot_i[(int)eSnapShot_int.Inventory_Slot4_Bullet] =
                slots[3] != null ? slots[3].GetComponent<GunNew>().bullet : -1;
        }

        // ==== SEND Active Slot Index ====
        if (netSync.hasAuthority)
        {
            // Only keys pressed this frame change the choice, and they are checked from 1 to 4, so
            // the lowest number wins if several go down together.
            if (Input.GetKeyDown(keyNum1))
            {
                _activeSlotIndex = 1;
            }
            else if (Input.GetKeyDown(keyNum2))
            {
                _activeSlotIndex = 2;
            }
            else if (Input.GetKeyDown(keyNum3))
            {
                _activeSlotIndex = 3;
            }
            else if (Input.GetKeyDown(keyNum4))
            {
                _activeSlotIndex = 4;
            }
        }
        else
        {
            // Non-authority instances follow the received index, clamped so that zero or an
            // out-of-range value still selects a valid slot, e.g. 0 becomes 1.
            _activeSlotIndex = Mathf.Clamp(netSync.receiveBuf_snapShot_i[(int)eSnapShot_int.Inventory_ActiveSlotIndex], 1, 4);
        }

        if (netSync.hasAuthority || netSync.isServer)
        {
            // On the authority this publishes the local choice; on a server without authority it
            // relays the index it received.
            netSync.sendBuf_snapShot_i[(int)eSnapShot_int.Inventory_ActiveSlotIndex] = _activeSlotIndex;
        }




        // === CHECK CURRENT INVENTORY STATUS ===
        for (int i = 0; i < slots.Count; ++i)
        {
            if (slots[i] != null)
            {
                // This runs every frame, so a weapon placed in a slot through sync is also given
                // this inventory as its user.
                slots[i].GetComponent<GunNew>().setUser(this);
            }
        }



    }

    #region PUBLIC METHODS
    public GameObject getActiveSlot()
    {
        return slots[_activeSlotIndex - 1];
    }

    public bool isActiveSlot(GameObject item)
    {
        return item == slots[_activeSlotIndex - 1];
    }

    public bool isOwned(GameObject item)
    {
        return slots.Contains(item);
    }

    public Transform getGunHolderTransform()
    {
        return transform;
    }

    /// <summary>
    /// Reads the received buffer, so on a client it reflects the server's latest broadcast; returns
    /// -1 for an empty slot or for an index outside 1 to 4.
    /// </summary>
    public int getActiveBullet_localPlayer()
    {
        switch(_activeSlotIndex)
        {
            case 1: return netSync.receiveBuf_snapShot_i[(int)eSnapShot_int.Inventory_Slot1_Bullet];
            case 2: return netSync.receiveBuf_snapShot_i[(int)eSnapShot_int.Inventory_Slot2_Bullet];
            case 3: return netSync.receiveBuf_snapShot_i[(int)eSnapShot_int.Inventory_Slot3_Bullet];
            case 4: return netSync.receiveBuf_snapShot_i[(int)eSnapShot_int.Inventory_Slot4_Bullet];
        }
        return -1;
    }
    #endregion
}
