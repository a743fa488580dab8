/*
 * Draws a health bar by stretching an image along x to the health ratio and blending its color
 * from the low color to the full color. It can also fade a CanvasGroup. After SetRatio, the bar
 * stays fully visible for fadeDelay seconds. After that it fades, unless the ratio lies inside the
 * stay-on band. OnDrawGizmos repeats the drawing so edits show in the scene view.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class HealthBarUI : MonoBehaviour {
	[SerializeField]
	Image bar;

	[Range(0f,1f)]
	[SerializeField]
	float healthRatio = 1.0f;

	[SerializeField]
	Color fullHealthColor = Color.green;
	[SerializeField]
	Color lowHealthColor = Color.red;

	[Header("Advanced")]
	[Range(0f,1f)]
	[SerializeField]
	float stayOnThredholdLeft = 0f;
	[Range(0f,1f)]
	[SerializeField]
	float stayOnThredholdRight = 1f;
	/// <summary>
	/// Alpha drops by this amount per second, so at 0.1 a fully visible bar takes ten seconds to
	/// vanish.
	/// </summary>
	[SerializeField]
	float fadeSpeed = 0.1f; // Fade out ratio point in one second
	[SerializeField]
	float fadeDelay = 5f;
	[Tooltip("Fade canvasgroup alpha when no change")]
	[SerializeField]
	bool fadeCanvasGroup = false;
	CanvasGroup canvasGroup;
	float time_to_fade = 0f;

	void Awake () {
		canvasGroup = GetComponent<CanvasGroup> ();
		if (fadeCanvasGroup) {
			Assert.IsNotNull (canvasGroup);
		}
		Assert.IsNotNull (bar);
	}

	void Start () {
		// If the band is inverted, no ratio can fall inside it, so the bar always fades.
		if (stayOnThredholdRight < stayOnThredholdLeft) {
			Debug.LogWarning ("HealthBar stayon thredhold bound invalid");
		}
		if (fadeCanvasGroup) {
			if (healthRatio <= stayOnThredholdRight && healthRatio >= stayOnThredholdLeft) {
				canvasGroup.alpha = 1f;
			} else {
				canvasGroup.alpha = 0f;
			}
		}
	}

	void Update () {
		if (bar == null) {
			// bar is destroied
			return;
		}

		// For example, a ratio of 0.25 gives a quarter-width bar whose color is a quarter of the
		// way from low to full.
		bar.transform.localScale = new Vector3 (healthRatio, 1f, 1f);
		bar.color = Color.Lerp (lowHealthColor, fullHealthColor, healthRatio);

		// advanced
		if (fadeCanvasGroup) {
			// time_to_fade starts at zero, so fading may begin at once if SetRatio is never
			// called.
			if (Time.time > time_to_fade) {
				bool healthWithinThredHold = healthRatio <= stayOnThredholdRight && healthRatio >= stayOnThredholdLeft;
				if (healthWithinThredHold) {
					canvasGroup.alpha = 1f;
				} else {
					canvasGroup.alpha = Mathf.Clamp01 (canvasGroup.alpha - (Time.deltaTime * fadeSpeed));
				}
			}
		}
	}

	public void SetRatio(float ratio) {
		healthRatio = ratio;
		if (fadeCanvasGroup) {
			canvasGroup.alpha = 1f;
		}
		// For example, SetRatio at time 10 with fadeDelay 5 keeps alpha at 1 until time 15.
		time_to_fade = Time.time + fadeDelay;
	}

	void OnDrawGizmos() {
		if (bar == null) {
			// bar is destroied
			return;
		}

		bar.transform.localScale = new Vector3 (healthRatio, 1f, 1f);
		bar.color = Color.Lerp (lowHealthColor, fullHealthColor, healthRatio);
	}
}
