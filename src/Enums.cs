/// <summary>
/// Named constants for the game: factions, round stages, item kinds, match states, and four keyed
/// sets of bool, float, game object and int snapshot slots.
/// </summary>
public enum Faction {
	/// <summary>
	/// SpawnPointManager makes one list per Faction value and indexes it by the int value, so these
	/// values must stay contiguous from zero.
	/// </summary>
	Spectator = 0,
	Human = 1,
	Robot = 2,
	Zombie = 3,
}

/// <summary>
/// PVPMode moves through these stages in order: freezeRound, then gameInProgress, then gameEnded.
/// </summary>
public enum GameModeStage {
	freezeRound = 0,
	gameInProgress = 1,
	gameEnded = 2,
}

public enum ItemType {
	None = 0,
	Gun = 1,
}

public enum MatchState {
	Lobby = 0,
	CountDown = 1,
	CountDownLocked = 2,
	LoadingMap = 3,
	PrepareMatch = 4,
	MatchInProgress = 5,
	WinConditionMet = 6,
	LoadingLobby = 7,
	LoadingNextMap = 8,
}

/// <summary>
/// Each snapshot enum starts with None at zero and ends with Custom_End one past its last named
/// key.
/// </summary>
public enum eSnapShot_bool {
	None = 0,
	ServerWebGL = 1,
	ServerBatchMode = 2,
	Key_Up = 3,
	Key_Down = 4,
	Key_Left = 5,
	Key_Right = 6,
	Shoot_Trigger = 7,
	Key_Use = 8,
	Key_Drop = 9,
	Custom_End = 10,
}

public enum eSnapShot_float {
	None = 0,
	Time_ServerTimePredictedByClient = 1,
	ServerTime = 2,
	LocalPlayerTime = 3,
	Movement_Pos_X = 4,
	Movement_Pos_Y = 5,
	Movement_Vel_X = 6,
	Movement_Vel_Y = 7,
	Movement_Angle = 8,
	Shoot_Pos_X = 9,
	Shoot_Pos_Y = 10,
	Shoot_Angle = 11,
	Shoot_time = 12,
	Custom_End = 13,
}

public enum eSnapShot_gameObject {
	None = 0,
	FireArm_Attack1_Shoot_Attacker = 1,
	Inventory_Slot1 = 2,
	Inventory_Slot2 = 3,
	Inventory_Slot3 = 4,
	Inventory_Slot4 = 5,
	Shoot_Weapon = 6,
	Custom_End = 7,
}

public enum eSnapShot_int {
	None = 0,
	ActiveSlot_Bullet = 1,
	ActiveSlot_Ammo = 2,
	Shoot_DamageMask = 3,
	Shoot_Seed = 4,
	Inventory_ActiveSlotIndex = 5,
	Inventory_Slot1_Bullet = 6,
	Inventory_Slot2_Bullet = 7,
	Inventory_Slot3_Bullet = 8,
	Inventory_Slot4_Bullet = 9,
	Custom_End = 10,
}
