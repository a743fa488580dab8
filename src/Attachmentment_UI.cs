/*
 * Pins a UI element's RectTransform to the screen position of a world Transform through the main
 * camera, each physics step and on gizmo drawing, and can destroy itself once that target is null.
 */
using UnityEngine;

public class Attachmentment_UI : MonoBehaviour
{
    [SerializeField]
    private Transform parent = null;
    [SerializeField]
    private bool fixZ = true;
    [SerializeField]
    [Tooltip("Destroy when parent is null during play mode")]
    private bool DestroyOnParentNull = false;

	// Use this for initialization
	void Start () {
		
	}
	
	void FixedUpdate () {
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
            Vector3 targetPoint = Camera.main.WorldToScreenPoint(parent.position);
            RectTransform t = GetComponent<RectTransform>();
            Vector3 outputVector = targetPoint;
            if (fixZ)
            {
                // Keeps the element's own depth instead of the camera distance that
                // WorldToScreenPoint puts in z.
                outputVector.z = t.position.z;
            }
            t.position = outputVector;
        }
    }

    void OnDrawGizmos()
    {
        privUpdateTransform();
    }

    public void SetAttachment(Transform newParent) { parent = newParent; }
}
