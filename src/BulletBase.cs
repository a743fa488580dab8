using UnityEngine;

/// <summary>
/// Raycast bullet that reports every hit to LocalNetSync and then stops at the hit point.
/// </summary>
public class BulletBase : MonoBehaviour
{
	float _bulletDamage = 100f;
	float _bulletSpeed = 100f;
	
	LayerMask _damageMask;
	
	GameObject _owner = null;
	
	// Use this for initialization
	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		if(!_isDead) {
			//raycast
			Vector2 rayOrigin = transform.position;
			Vector2 rayDirection = (transform.rotation * Vector3.right).normalized;
			
			float rayDistance = Time.deltaTime * _bulletSpeed;
			
			RaycastHit2D rayHit = Physics2D.Raycast(rayOrigin, rayDirection, rayDistance, _damageMask);
			
			if (rayHit.collider != null) {
				// No component check here, so any collider on _damageMask gets the call.
				LocalNetSync.hitDamage (_bulletDamage, rayHit.collider.gameObject, _owner);
				transform.position = rayHit.point;
				_isDead = true;
			}
			else {
				//just move forward
				transform.position = rayDirection * rayDistance  + (Vector2)transform.position;
			}
		}
	}	
	bool _isDead = false;
	
	//using the method below, so that _damageMask and owner can be changed on the fly	
	public void initializeBullet(float damage, float speed, LayerMask theDamageMask, GameObject owner) {
		_bulletDamage = damage;
		_bulletSpeed = speed;				
		_owner = owner;

        _damageMask = theDamageMask;
	}
}
