/*
 * Changes the x and y scale of a target transform, which is its own transform unless another is
 * set, and leaves z and any locked axis unchanged. scaleSize multiplies the scale, while setSize
 * overwrites it.
 */
using UnityEngine;

public class Scaler : MonoBehaviour {
	[SerializeField]
	[Tooltip("X scale remains the same")]
	bool lockX = false;
	[Tooltip("Y scale remains the same")]
	[SerializeField]
	bool lockY = false;
	[Tooltip("If null, set to local transform at awake() by default")]
	[SerializeField]
	Transform transformToScale = null;

	// Use this for initialization
	void Awake () {
		if (transformToScale == null) {
			transformToScale = transform;
		}
	}
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// For example, scale (2,3,1) with lockY set, after scaleSize(0.5), becomes (1,3,1).
	/// </summary>
	public void scaleSize(float scale) {
		Vector3 localScale = transformToScale.localScale;
		if (!lockX) {
			localScale.x *= scale;
		}
		if (!lockY) {
			localScale.y *= scale;
		}
		transformToScale.localScale = localScale;
	}

	public void setSize(float size) {
		Vector3 localScale = transformToScale.localScale;
		if (!lockX) {
			localScale.x = size;
		}
		if (!lockY) {
			localScale.y = size;
		}
		transformToScale.localScale = localScale;
	}
}
