using UnityEngine;

/// <summary>
/// Holdable item that tracks its user and turns physics and sync off while equipped.
/// </summary>
public class ItemBase : MonoBehaviour
{
	[SerializeField]
	private float weight = 10f;
	
	public ItemType getItemType() {
		return itemType;
	}
		
	protected ItemType itemType = ItemType.None;
	
	[SerializeField]
	protected PlayerGame user;

	[SerializeField]
	private MovementNetworked movement;

	[SerializeField]
	private new Collider2D collider;
	
	[SerializeField]
	private Rigidbody2D RB;

	// Use this for initialization
	private void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
	
	/// <summary>
	/// Owned exactly when user is non-null.
	/// </summary>
	public bool isOwned() {
		if (user != null) {
			return true;
		}
		else {
			return false;
		}
	}
	
	public void setUser(PlayerGame newUser) {
		user = newUser;
	}

    public PlayerGame getUser() {
        return user;
    }
	
	//inventory trigger it on server side (it will sync)
	public void equip(PlayerGame newUser, Transform weaponBone) {
		user = newUser;
	
		// Parent first, then zero the local pose, so the item snaps onto the bone.
		this.transform.SetParent(weaponBone);
		
		this.transform.localPosition = Vector3.zero;
		this.transform.localRotation = Quaternion.identity;

		// With physics and the collider off, the body cannot pull the item away from the bone.
		RB.simulated = false;
		collider.enabled = false;

		//stop sync on gun
		movement.stopSync();
	}	
	
	public void dequip() {
		user = null;

		// SetParent(null) keeps the world position, so the item drops where it was held.
		this.transform.SetParent(null);

		RB.simulated = true;

		collider.enabled = true;

		//unstop sync on gun
		movement.startSync();
	}
	
	public float getWeight() {
		return weight;
	}
}
