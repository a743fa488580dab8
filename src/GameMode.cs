/*
 * Networked base holding scene-wired start and end events and the current stage, which begins at
 * the freeze round; it adds no behaviour itself.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

public class GameMode : NetworkBehaviour
{
    [SerializeField]
    [Tooltip("When game starts, after freeze round")]
    protected UnityEvent OnGameStart = new UnityEvent();
    [Tooltip("When game ends, conditions met; eg. pvp mode ends when 2 teams\' tickets run out, thenfore triggers this")]
    [SerializeField]
    protected UnityEvent OnGameEnd = new UnityEvent();

    protected GameModeStage gameStage = GameModeStage.freezeRound;
}
