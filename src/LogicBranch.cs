/*
 * Stores a boolean that can be set or flipped and, when tested, raises either the true or the
 * false event, so scene wiring can branch on state.
 */
using UnityEngine;
using UnityEngine.Events;

public class LogicBranch : MonoBehaviour
{
    [SerializeField]
    private bool value = false;
    [SerializeField]
    private UnityEvent OnFalse = new UnityEvent();
    [SerializeField]
    private UnityEvent OnTrue = new UnityEvent();

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void toggleTest()
    {
        // Flips before testing, so the event fired reflects the new value.
        toggle();
        test();
    }
    public void setValue(bool newValue)
    {
        value = newValue;
    }
    public void toggle()
    {
        value = !value;
    }
    public void test()
    {
        if (value)
        {
            OnTrue.Invoke();
        }
        else
        {
            OnFalse.Invoke();
        }
    }
}
