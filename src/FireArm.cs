/*
 * Weapon item whose attack1 spawns one bullet prefab per pellet at the given position, each turned
 * by the shoot direction plus a random spread, and passes damage, speed, mask and user to its
 * BulletBase. Seeding the global Random first makes the spread repeat for any caller using the
 * same seed. attack1 neither reads nor lowers ammo.
 */
using UnityEngine;
using System;

public class FireArm : ItemObjBase
{

	//========Muzzle handling========

	
	[Header("Bones")]


	[SerializeField]
	Transform muzzlePoint;


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	
	//========Gun varialbles========

	[Header("Gun attribute")]


	[SerializeField]
	int ammo = 10;

	[SerializeField]
	int maxAmmo = 10;


	[SerializeField]
	float accuracy = 20;

	[SerializeField]
	[Tooltip("How many bullets shot each time? eg. shotgun shoots 12 pellets instead of 1")]
	int pellet = 1;

	[SerializeField]
	float bulletDamage = 100f;

	[SerializeField]
	float bulletSpeed = 100f;

	[Header("Projectile attribute")]
	[SerializeField]
	private GameObject bulletPrefab;

	public override void attack1(Vector2 shootPosition, float shootDirection, int seed, LayerMask damageMask, GameObject user) {
		UnityEngine.Random.seed = seed;
		
		for (int i = 0; i < pellet; i++) {
			float randomNumber = UnityEngine.Random.value;
			float randomAngle = randomNumber * accuracy;
			// The spread is centred on zero: with accuracy 20 and a value of 0.75, randomAngle is
			// 15 and the offset is +5 degrees, so offsets stay within plus or minus accuracy/2.
			float angleOffset = randomAngle - accuracy / 2;
			Quaternion spreadedAngle = Quaternion.AngleAxis(angleOffset, Vector3.forward);
			
			Quaternion bulletFiringAngle = Quaternion.AngleAxis(shootDirection, Vector3.forward);
			
			GameObject spawnedBullet = Instantiate(bulletPrefab, shootPosition, bulletFiringAngle * spreadedAngle);
			
			
			BulletBase bullet = spawnedBullet.GetComponent<BulletBase>();
			bullet.initializeBullet(bulletDamage, bulletSpeed, damageMask, user);
		}
		

	}
		
	public void reload() {
		ammo = maxAmmo;
	}

	public Vector2 getMuzzlePosition() {
		return muzzlePoint.position;
	}
	
}
