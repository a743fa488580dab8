/*
 * Lets the owning player pick up, drop and use one item at a time, with the server deciding every
 * equip and drop. Input methods act only on the client with authority: a host calls the Sv_
 * methods directly, and a remote client goes through a Command. The server checks the item, its
 * range and ownership, sends an RPC so non-server peers repeat the change, and applies the change
 * itself. equip and dequip keep currentItem, the item's attachment and the player's Rigidbody2D
 * mass in step on each peer.
 */
using UnityEngine;
using UnityEngine.Networking;

public class InventoryNetworked : NetworkBehaviour
{

    [SerializeField]
    ItemBase currentItem = null;

    [SerializeField]
    LayerMask itemLayer;

    [Header("Pickup Item")]
    [SerializeField]
    float pickUpDistance = 1f;

    [Header("Drop Item")]
    [SerializeField]
    float dropForce = 300f;

    [SerializeField]
    Transform weaponBone;

    [Header("PlayerGame")]
    [SerializeField]
    PlayerGame playerGame;

    [SerializeField]
    Rigidbody2D RB;

    void Start()
    {

    }
    void Update()
    {
    }

    #region Client Inputs Functions
    public void pickUpNearBy()
    {
        if (hasAuthority)
        {
            // Only the first item found in range is tried; the server checks the range again using
            // its own positions.
            Collider2D itemCollider = Physics2D.OverlapCircle(transform.position, pickUpDistance, itemLayer);
            if (itemCollider != null)
            {
                if (isServer)
                {
                    Sv_equip(itemCollider.gameObject);
                }
                else
                {
                    Cmd_equip(itemCollider.gameObject);
                }
            }
        }
    }

    public void dropCurrentItem()
    {
        if (hasAuthority)
        {
            if (currentItem != null)
            {
                if (isServer)
                {
                    Sv_dequip(currentItem.gameObject);
                }
                else
                {
                    Cmd_dequip(currentItem.gameObject);
                }
            }
        }
    }
    #endregion

    #region Client Sync Functions
    [Command]
    private void Cmd_equip(GameObject itemObject)
    {
        Sv_equip(itemObject);
    }
    [Command]
    private void Cmd_dequip(GameObject itemObject)
    {
        Sv_dequip(itemObject);
    }

    [ServerCallback]
    private void Sv_equip(GameObject itemObject)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if (itemObject == null)
        {
            return;
        }

        ItemBase item = itemObject.GetComponent<ItemBase>();
        // The client's choice is checked again with the server's view, so an item sent from out of
        // range is ignored.
        if (item == null || !isWithinPickUpRange(itemObject))
        {
            return;
        }

        // An item is taken only when nobody holds it and this player holds nothing.
        if (!item.isOwned() && currentItem == null)
        {
            Rpc_equip(itemObject);
            equip(item);
        }
    }
    [ServerCallback]
    private void Sv_dequip(GameObject itemObject)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if (itemObject == null)
        {
            return;
        }

        ItemBase item = itemObject.GetComponent<ItemBase>();
        // Drops only the item this player really holds, matched by both its user and currentItem.
        if (item != null && item.getUser() == playerGame && currentItem == item)
        {
            Rpc_dequip(itemObject);
            dequip(item);
        }
    }

    private bool isWithinPickUpRange(GameObject itemObject)
    {
        // OverlapCircleAll returns every collider in range, so the exact item is found even when
        // several items lie close together.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, pickUpDistance, itemLayer);
        foreach (Collider2D itemCollider in colliders)
        {
            if (itemCollider.gameObject == itemObject)
            {
                return true;
            }
        }
        return false;
    }

    [ClientRpc]
    private void Rpc_equip(GameObject itemObject)
    {
        if (isServer) return; // a host has already equipped it
        equip(itemObject.GetComponent<ItemBase>());
    }
    [ClientRpc]
    private void Rpc_dequip(GameObject itemObject)
    {
        if (isServer) return; // a host has already dropped it
        dequip(itemObject.GetComponent<ItemBase>());
    }
    private void equip(ItemBase item)
    {
        currentItem = item;
        item.equip(playerGame, weaponBone);
        // Mass rises by the item's weight, and dequip takes the same amount back; e.g. a body of
        // 70 carrying an item of 5 weighs 75 until the item is dropped.
        RB.mass += item.getWeight();
    }
    private void dequip(ItemBase item)
    {
        currentItem = null;
        item.dequip();
        // The force is applied in the item's local space, so the drop direction follows the item's
        // current rotation.
        item.GetComponent<Rigidbody2D>().AddRelativeForce(Vector3.right * dropForce);
        RB.mass -= item.getWeight();
    }
    #endregion


    #region Client: Input Functions

    public void useItem()
    {
        if (hasAuthority)
        {
            if (currentItem != null)
            {
                ItemType itemType = currentItem.getItemType();
                switch (itemType)
                {
                    case ItemType.Gun:
                        Gun gun = currentItem.GetComponent<Gun>();
                        Vector2 muzzlePosition = gun.getMuzzlePosition();
                        Quaternion muzzleRotation = currentItem.transform.rotation;
                        // The int overload of Random.Range excludes its upper bound, so the id
                        // runs from 0 to 999.
                        int specifiedshotID = Random.Range(0, 1000);
                        RemoteAction.shootGun(muzzlePosition, muzzleRotation, specifiedshotID,gun);
                        break;
                    default:
                        break;
                }
                
            }
        }
    }


    #endregion

}
