/*
 * Forces a VerticalLayoutGroup to rebuild by flipping its enabled flag every frame for a chosen
 * span of seconds, then leaves it enabled. forceUpdate sets the deadline, and Update does the
 * flipping.
 */
using UnityEngine;
using UnityEngine.UI;

public class FixLayoutOnEnabled : MonoBehaviour
{

    VerticalLayoutGroup vertical;

    private float timeToStopUpdate = 0;
   
    // Start is called before the first frame update
    void Start()
    {
        vertical = GetComponent<VerticalLayoutGroup>();
    }

    // Update is called once per frame
    void Update()
    {
        // Before the deadline the group alternates off and on each frame. For example,
        // forceUpdate(0.5) called at time 10 flips it until time 10.5.
        if (Time.time < timeToStopUpdate)
        {
            if (vertical.enabled)
            {
                vertical.enabled = false;
            }
            else
            {
                vertical.enabled = true;
            }
        }
        else
        {
            vertical.enabled = true;
        }
    }

    public void forceUpdate(float seconds)
    {
        timeToStopUpdate = Time.time + seconds;
    }
}
