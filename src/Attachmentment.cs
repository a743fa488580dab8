using UnityEngine;

/// <summary>
/// World-space follower: keeps this object at its parent's position, and at its rotation too when
/// followRotation is set.
/// </summary>
public class Attachmentment : MonoBehaviour
{
    [SerializeField]
    private Transform parent = null;
    [SerializeField]
    private bool fixZ = true;
    [SerializeField]
    private bool followRotation = false;
    [SerializeField]
    [Tooltip("Destroy when parent is null during play mode")]
    private bool DestroyOnParentNull = false;

    void FixedUpdate()
    {
        privUpdateTransform();
        if(parent==null && DestroyOnParentNull)
        {
            Destroy(gameObject);
        }
    }

    private void privUpdateTransform()
    {
        if(parent != null)
        {
            Vector3 outputVector = parent.position;
            if (fixZ)
            {
                outputVector.z = transform.position.z;
            }
            transform.position = outputVector;
            if (followRotation)
            {
                transform.rotation = parent.rotation;
            }
        }
    }

    public void SetAttachment(Transform newParent) { parent = newParent; }
}
