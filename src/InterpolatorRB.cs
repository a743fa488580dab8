/*
 * Eases a Rigidbody2D toward a target position and rotation set from outside, moving a fixed
 * fraction of the remaining gap each frame and zeroing velocity so physics does not fight the
 * easing; each channel stops once within its threshold and can be switched off.
 */
using UnityEngine;

public class InterpolatorRB : MonoBehaviour {
    [SerializeField]
    private Rigidbody2D RB;
    [SerializeField]
    private float interpolationRatioPosition = 0.1f;
    [SerializeField]
    private float interpolationRatioRotation = 0.2f;

    [SerializeField]
    private bool dontInterpolatePosition = false;
    bool isInterpolatingPosition = false;
    Vector2 interpolationPosition = Vector2.zero;

    [SerializeField]
    private bool dontInterpolateRotation = false;
    bool isInterpolatingRotation = false;
    float interpolationRotation = 0f;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if(!dontInterpolatePosition && isInterpolatingPosition){
            // A squared distance under 0.01 means within 0.1 units; only then does position easing
            // end.
            if(Vector2.SqrMagnitude(RB.position - interpolationPosition) < 0.01f){
                isInterpolatingPosition = false;
            } else {
                // With ratio 0.1 each frame covers a tenth of the remaining gap, e.g. 10 units
                // away moves 1 unit, so the approach slows geometrically.
                RB.MovePosition(Vector2.Lerp(RB.position, interpolationPosition, interpolationRatioPosition));
                RB.velocity = Vector2.zero;
            }
        }
        if(!dontInterpolateRotation && isInterpolatingRotation){
            if(Mathf.Abs(Mathf.DeltaAngle(RB.rotation, interpolationRotation)) < 0.3f){
                isInterpolatingRotation = false;
            } else {
                RB.MoveRotation(Mathf.LerpAngle(RB.rotation, interpolationRotation, interpolationRatioRotation));
                RB.angularVelocity = 0f;
            }
        }
    }

    public void interpolateToPosition(Vector2 newPosition)
    {
        isInterpolatingPosition = true;
        interpolationPosition = newPosition;
    }

    public void interpolateToRotation(float newRotation)
    {
        isInterpolatingRotation = true;
        interpolationRotation = newRotation;
    }
}
