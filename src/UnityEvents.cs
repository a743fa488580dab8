/*
 * Serializable typed UnityEvent subclasses, so int, float and string listeners can be set in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable]
public class UnityEventInt : UnityEvent<int> {
    
}

[System.Serializable]
public class UnityEventFloat: UnityEvent<float> {

}

[System.Serializable]
public class UnityEventString: UnityEvent<string> {

}
