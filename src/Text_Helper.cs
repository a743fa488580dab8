/*
 * Writes a number into a UI Text between a fixed prefix and postfix. For example, prefix "HP: "
 * and the value 42 show "HP: 42".
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class Text_Helper : MonoBehaviour {

	[SerializeField]
	Text textSegment;

	[SerializeField]
	string prefix = "";
	[SerializeField]
	string postfix = "";

	void Awake() {
		Assert.IsNotNull (textSegment);
	}

	public void setString(int value) {

		textSegment.text = prefix + value.ToString() + postfix;
	}
	public void setString(float value) {
		textSegment.text = prefix + value.ToString() + postfix;
	}
}
