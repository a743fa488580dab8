/*
 * A gun object that follows an inventory holder while it is owned and goes back to being a free,
 * networked pickup otherwise; it also spawns bullets on request. Update checks ownership again
 * each frame, so setUser only proposes a user, and a user that no longer owns the gun is dropped.
 * Fire rate is limited by hasCoolDown, measured against real time. spawnBullet spreads each pellet
 * randomly within accuracyAngle and passes damage, speed and authority to BulletNew.
 */
using UnityEngine.Assertions;
using UnityEngine;
using UnityEngine.Networking;

public class GunNew : MonoBehaviour
{
    //Prefab
    [SerializeField]
    GameObject bulletPrefab;

    [SerializeField]
    Transform muzzleTransform;


    //Self
    Attachmentment attachment;
    NetworkTransform networkTransform;
    BoxCollider2D collider;
    [SerializeField]
    Transform rendererTransform;

    public int bullet = 30;
    [SerializeField]
    int capacity = 30;
    public int ammo = 300;
    [SerializeField]
    int rateOfFire = 12; //Per unit time

    [SerializeField]
    float damage = 40;

    [SerializeField]
    float muzzleSpeed = 100;

    [SerializeField]
    float accuracyAngle = 10;
    [SerializeField]
    int pellet = 1;

    [SerializeField]
    bool automatic = false;

    float prevShootTime = 0;

    InventoryEquipmentNetSync user = null;


    // Start is called before the first frame update
    void Start()
    {
        attachment = GetComponent<Attachmentment>();
        networkTransform = GetComponent<NetworkTransform>();
        collider = GetComponent<BoxCollider2D>();

        // If the serialized references are empty, child objects named "renderer" and "muzzle" are
        // used instead. The asserts below fail if any part is still missing.
        if (rendererTransform == null)
        {
            rendererTransform = transform.Find("renderer");
        }
        if (muzzleTransform ==null)
        {
            muzzleTransform = transform.Find("muzzle");
        }

        Assert.IsNotNull(attachment);
        Assert.IsNotNull(networkTransform);
        Assert.IsNotNull(rendererTransform);
        Assert.IsNotNull(muzzleTransform);
        Assert.IsNotNull(collider);

    }



    // Update is called once per frame
    void Update()
    {
        // The user is kept only while it still reports owning this gun.
        user = user != null && user.isOwned(gameObject) ? user : null;
        if (user != null)
        {
            attachment.SetAttachment(user.getGunHolderTransform());

            // While the gun is held, the attachment drives its position, so network transform
            // syncing and the pickup collider are switched off. Only the gun in the active slot is
            // shown.
            networkTransform.enabled = false;
            collider.enabled = false;


            if (user.isActiveSlot(gameObject))
            {
                rendererTransform.gameObject.SetActive(true);
            }
            else
            {
                rendererTransform.gameObject.SetActive(false);
            }

        }
        else
        {
            collider.enabled = true;
            rendererTransform.gameObject.SetActive(true);

            attachment.SetAttachment(null);

            networkTransform.enabled = true;
        }
    }

    public void setUser(InventoryEquipmentNetSync newUser)
    {
        user = newUser;
    }

    public bool hasBullet()
    {
        return  true ;
    }

    public bool hasCoolDown()
    {
        // The cooldown lasts 1/rateOfFire seconds, so a rateOfFire of 12 allows a shot after about
        // 0.083 s. With rateOfFire 0 the division gives infinity, and the cooldown never ends.
        return Time.realtimeSinceStartup > prevShootTime + (1.0 / rateOfFire);
    }
    public bool isAutomatic()
    {
        return automatic;
    }

    public void spawnBullet(Vector2 muzzlePosition, float angle, bool hasAuthority)
    {
        //Cool down up
        prevShootTime = Time.realtimeSinceStartup;

        // One round is taken per call, however many pellets are fired.
        bullet--;
        //Instantical bullet
        for (int i = 0; i < pellet; i++)
        {
            // Each pellet deviates uniformly between minus and plus half of accuracyAngle. With 10
            // degrees, a random value of 0.8 gives 8 - 5 = +3 degrees.
            float rngValue = Random.value;
            float rngAngle = rngValue * accuracyAngle;
            float finalAngleDev = rngAngle - (accuracyAngle / 2);

            Quaternion quaternionErr = Quaternion.AngleAxis(finalAngleDev, Vector3.forward);

            // The spread is applied on top of the aim rotation about Z, and BulletNew then flies
            // along the resulting right axis.
            GameObject newBullet = Instantiate(bulletPrefab, muzzlePosition,
                                                Quaternion.AngleAxis(angle, Vector3.forward) * quaternionErr);

            BulletNew bulletScript = newBullet.GetComponent<BulletNew>();
            bulletScript.damage = damage;
            bulletScript.speed = muzzleSpeed;
            bulletScript.hasAuthority = hasAuthority;
        }
    }

    //Any mode
    public void shoot(bool hasAuthority)
    {
        // Aims with the muzzle's world position and the gun's own Z rotation.
        spawnBullet(muzzleTransform.position, transform.rotation.eulerAngles.z, hasAuthority);
    }

    //Read muzzle position and angle

    public Vector2 getMuzzle()
    {
        return muzzleTransform.position;
    }
    public float getAngle()
    {
        return transform.rotation.eulerAngles.z;
    }
}
