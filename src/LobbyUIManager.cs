using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows or hides the lobby canvas per scene and shows the player count or countdown taken from the
/// synced match manager.
/// </summary>
public class LobbyUIManager : MonoBehaviour
{
	static private LobbyUIManager singleton = null;   // singleton


	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private Transform panelPlayers;
	[SerializeField] private Text textNumPlayerToStart;
	[SerializeField] private Text textCountDown;
	[SerializeField] private InputField inputMapName;


	private void Awake()
	{
		if(singleton == null)
		{
			singleton = this;
		}

		// Needs LobbyManager.l_singleton to exist before this Awake runs, otherwise this line
		// throws.
		inputMapName.text = LobbyManager.l_singleton.playScene;
	}

	void OnLevelWasLoaded(int level)
	{
		// This fix a lot of ui bug !
		// Base lib mess up everywhere with OnLevelWasLoaded hook... 
		string sceneName = SceneManager.GetSceneByBuildIndex(level).name;

		// Every scene other than the lobby hides the canvas and blocks input, while the object
		// itself remains.
		if (sceneName != LobbyManager.l_singleton.lobbyScene)
		{
			canvasGroup.interactable = false;
			canvasGroup.alpha = 0;
		}
		else
		{
			canvasGroup.interactable = true;
			canvasGroup.alpha = 1;

			// Force Update layout as there's an issue with this unity function when sub node actives itself or not ...
			panelPlayers.GetComponent<FixLayoutOnEnabled>().forceUpdate(2.0f);
		}
	}

	private void Update()
	{
		// Outside the lobby scene the canvas stays hidden and locked
		if (MatchManagerNetworked.singleton != null && SceneManager.GetActiveScene().name == LobbyManager.l_singleton.lobbyScene)
		{
			// Calculate required player to start the game
			int numPlayerRequired = Mathf.Max(0, MatchManagerNetworked.singleton.minimumPlayersToStart - MatchManagerNetworked.singleton.numPlayersConnected);
			textNumPlayerToStart.text = "Needs "+numPlayerRequired+" more player(s) to start...";

			// Countdown is local copy, do not use ready state of lobbyslot

			// update count down text
			if (MatchManagerNetworked.singleton.lobbyCountDownRemain > 0)
			{
				textNumPlayerToStart.gameObject.SetActive(false);
				textCountDown.gameObject.SetActive(true);
				// Remaining seconds rounded up, so the last second reads 1
				textCountDown.text = "Start in " + Mathf.CeilToInt(MatchManagerNetworked.singleton.lobbyCountDownRemain) + " seconds...";
				
				// player cannot change ui when countdown last few seconds
				if (MatchManagerNetworked.singleton.lobbyCountDownRemain < LobbyManager.l_singleton.getCountDownLockDuration())
				{
					canvasGroup.interactable = false;
				}
				else
				{
					canvasGroup.interactable = true;
				}
			}
			else
			{
				textNumPlayerToStart.gameObject.SetActive(true);
				canvasGroup.interactable = true;
				textCountDown.gameObject.SetActive(false);
			}
		}
	}

	// function to be call by anyone to link a (lobby) player to ui
	static public void insertPlayer(GameObject lobbyPlayer)
	{
		// Needs the UI manager to exist in the scene before any lobby player calls this.
		Assert.IsNotNull(lobbyPlayer, "lobbyPlayer null");
		Assert.IsNotNull(singleton, "singleton null");
		Assert.IsNotNull(lobbyPlayer.transform, "singleton lobbyPlayer transform null");

		lobbyPlayer.transform.SetParent(singleton.panelPlayers);
	}
}
