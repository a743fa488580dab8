using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups the scene's spawn points by faction for lookups through static methods.
/// </summary>
public class SpawnPointManager : MonoBehaviour {
	static SpawnPointManager singleton = null;

	// spawning points manager. This stores all spawn points in this scene
	List<List<SpawnPoint>> spawnPointsMatrix;

	void Awake() {
		// The last instance to wake wins; the static getters fail before any Awake.
		singleton = this;

		// intialize spawn points
		spawnPointsMatrix = new List<List<SpawnPoint>> ();
		// One list for each Faction value, indexed by its integer value.
		for (int i = 0; i < System.Enum.GetValues (typeof(Faction)).Length; i++) {
			spawnPointsMatrix.Add(new List<SpawnPoint> ());
		}

		// put all scene markers to its corresponding entry
		SpawnPoint [] allSpawnPoints = FindObjectsOfType<SpawnPoint> ();
		foreach (SpawnPoint spawnPoint in allSpawnPoints) {
			spawnPointsMatrix [(int)spawnPoint.getFaction ()].Add (spawnPoint);
		}
	}

	// Use this for initialization
	void Start () {
		
	}
		
	/// <summary>
	/// The live list is returned, so callers who change it change the shared data.
	/// </summary>
	public static List<SpawnPoint> getSpectatorSpawnPoints() {
		return singleton.spawnPointsMatrix[(int)Faction.Spectator];
	}

	public static List<SpawnPoint> getHumanSpawnPoints() 
	{
		return singleton.spawnPointsMatrix[(int)Faction.Human];
	}

	public static List<SpawnPoint> getRobotSpawnPoints() 
	{
		return singleton.spawnPointsMatrix[(int)Faction.Robot];
	}

	public static List<SpawnPoint> getZombieSpawnPoints() 
	{
		return singleton.spawnPointsMatrix[(int)Faction.Zombie];
	}

	// Get spawn points of a faction
	public static List<SpawnPoint> getSpawnPoints(Faction faction)
	{
		return singleton.spawnPointsMatrix[(int)faction];
	}
}
