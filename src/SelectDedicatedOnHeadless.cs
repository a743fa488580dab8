/*
 * In batch mode, clicks the dedicated-server button at start without user input.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectDedicatedOnHeadless : MonoBehaviour
{
	[SerializeField] private Button dedicatedButton;

	private void Start()
	{
		if (Application.isBatchMode)
		{
			dedicatedButton.onClick.Invoke();
		}
	}
}
