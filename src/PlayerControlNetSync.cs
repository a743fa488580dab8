using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Camera follow and scroll zoom, applied only for the locally owned player.
/// </summary>
public class PlayerControlNetSync : MonoBehaviour
{
    SnapShotNetSync netSync;

    [Header("Camera")]
    [SerializeField] float camZoomMax = 30;
    [SerializeField] float camZoomMin = 10;

    void Awake()
    {
        netSync = GetComponent<SnapShotNetSync>();
    }

    // Update is called once per frame
    void Update()
    {
        // Update camera position so that the camera is only focused to this netview (only local player camera)
        if (netSync.hasAuthority)
        {
            Camera mainCam = Camera.main;
            Vector3 targetWorldPos = transform.position;
            // Keeps the camera's own depth so only x and y follow the player.
            targetWorldPos.z = mainCam.transform.position.z;
            mainCam.transform.position = targetWorldPos;
            // Scrolling up shrinks the orthographic size (zooming in), bounded by camZoomMin and
            // camZoomMax.
            mainCam.orthographicSize = Mathf.Clamp(mainCam.orthographicSize - Input.mouseScrollDelta.y, camZoomMin, camZoomMax);
        }

    }
}
