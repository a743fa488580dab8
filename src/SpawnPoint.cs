/*
 * Marks a position as a spawn point for one faction and draws an icon for that faction in the
 * scene view. SpawnPointManager groups these points by getFaction.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour {
	[SerializeField]
	Faction faction = Faction.Spectator;
	 
	void OnDrawGizmos() {
		switch(faction){
			case Faction.Spectator:
				// Gizmos.DrawIcon looks up these file names in the project's Gizmos folder.
				Gizmos.DrawIcon (transform.position, "SpawnPointSpectator.png", true);
				break;
			case Faction.Human:
				Gizmos.DrawIcon (transform.position, "SpawnPointHuman.png", true);
				break;
			case Faction.Robot:
				Gizmos.DrawIcon (transform.position, "SpawnPointRobot.png", true);
				break;
			case Faction.Zombie:
				Gizmos.DrawIcon (transform.position, "SpawnPointZombie.png", true);
				break;
		}
	}

	public Faction getFaction() {
		return faction;
	}

}
