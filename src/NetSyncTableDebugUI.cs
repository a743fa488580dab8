/*
 * Shows a debug overlay of one character's snapshot buffers, plus a scrolling text console. Start
 * creates one text row per buffer index in paired send and receive tables for each value type.
 * Update lets a click in the world pick a SnapShotNetSync and a key choose which type's tables to
 * show, makes the camera follow the pick, and rewrites each row from the buffers. Row i of each
 * table stands for enum value i, so the rows must be built before Update fills them. The static
 * printString writes into the console rows through the last instance started.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NetSyncTableDebugUI : MonoBehaviour
{
    /// <summary>
    /// Labels for buffer indices; an index missing here shows with an empty label, because
    /// TryGetValue leaves null and string concatenation treats null as empty.
    /// </summary>
    Dictionary<eSnapShot_bool, string> boolNames = new Dictionary<eSnapShot_bool, string>()
    {
        { eSnapShot_bool.ServerWebGL, "Server WebGL"},
        { eSnapShot_bool.ServerBatchMode, "Server Batch"},
        { eSnapShot_bool.Key_Up, "up"},
        { eSnapShot_bool.Key_Down, "down"},
        { eSnapShot_bool.Key_Left, "left"},
        { eSnapShot_bool.Key_Right, "right"},
        { eSnapShot_bool.Key_Use, "use"},
        { eSnapShot_bool.Key_Drop, "drop"},
    };

    Dictionary<eSnapShot_int, string> intNames = new Dictionary<eSnapShot_int, string>()
    {
        { eSnapShot_int.ActiveSlot_Bullet, "bullet"},
        { eSnapShot_int.ActiveSlot_Ammo, "ammo"},
        { eSnapShot_int.Shoot_DamageMask, "dmgmask"},
        { eSnapShot_int.Inventory_ActiveSlotIndex, "activeSlot"}
    };

    Dictionary<eSnapShot_float, string> floatNames = new Dictionary<eSnapShot_float, string>()
    {
        { eSnapShot_float.Time_ServerTimePredictedByClient, "predSVTime"},
        { eSnapShot_float.ServerTime, "serverTime"},
        { eSnapShot_float.LocalPlayerTime, "localTime"},
        { eSnapShot_float.Movement_Pos_X, "x"},
        { eSnapShot_float.Movement_Pos_Y, "y"},
        { eSnapShot_float.Movement_Vel_X, "velX"},
        { eSnapShot_float.Movement_Vel_Y, "velY"},
        { eSnapShot_float.Movement_Angle, "rotation"},
        { eSnapShot_float.Shoot_Angle, "shootAngle"},
        { eSnapShot_float.Shoot_Pos_X, "shootPosX"},
        { eSnapShot_float.Shoot_Pos_Y, "shootPosY"},
    };

    Dictionary<eSnapShot_gameObject, string> gameObjectNames = new Dictionary<eSnapShot_gameObject, string>()
    {
        { eSnapShot_gameObject.Inventory_Slot1, "slot1"},
        { eSnapShot_gameObject.Inventory_Slot2, "slot2"},
        { eSnapShot_gameObject.Inventory_Slot3, "slot3"},
        { eSnapShot_gameObject.Inventory_Slot4, "slot4"},
        { eSnapShot_gameObject.Shoot_Weapon, "shootWeapon"},
    };

    [Header("Console")]
    [SerializeField] RectTransform consoleTransform;

    /// <summary>
    /// Text colours that tell send rows from receive rows.
    /// </summary>
    [SerializeField] Color sendTableColor = Color.green;
    [SerializeField] Color receiveTableColor = Color.cyan;
    [SerializeField] GameObject netSyncDataEntryPrefab;
    [SerializeField] RectTransform boolTransform;
    [SerializeField] RectTransform boolSendTableTransform;
    [SerializeField] RectTransform boolReceiveTableTransform;

    [SerializeField] RectTransform floatTableTransform;
    [SerializeField] RectTransform floatSendTableTransform;
    [SerializeField] RectTransform floatReceiveTableTransform;

    [SerializeField] RectTransform intTableTransform;
    [SerializeField] RectTransform intSendTableTransform;
    [SerializeField] RectTransform intReceiveTableTransform;

    [SerializeField] RectTransform gameObjectTableTransform;
    [SerializeField] RectTransform gameObjectSendTableTransform;
    [SerializeField] RectTransform gameObjectReceiveTableTransform;

    /// <summary>
    /// Layers a click can select from; the hit collider must share its object with a
    /// SnapShotNetSync, or the selection becomes null.
    /// </summary>
    [SerializeField] LayerMask clickSelectTargetLayer;
    [SerializeField] KeyCode leftClick;
    [SerializeField] KeyCode keyBool;
    [SerializeField] KeyCode keyFloat;
    [SerializeField] KeyCode keyInt;
    [SerializeField] KeyCode keyGameObject;

    private SnapShotNetSync currentNetSync;
    /// <summary>
    /// -1 shows no table; 0 is bool, 1 float, 2 int, 3 gameObject.
    /// </summary>
    public int currentEnabledTable = -1;
    /// <summary>
    /// Set in Start; printString relies on it.
    /// </summary>
    static NetSyncTableDebugUI singleton;

    // Start is called before the first frame update
    void Start()
    {
        singleton = this;

        // Custom_End serves as the entry count, so each enum value below it gets one send row and
        // one receive row.
        for (int i = 0; i < (int)eSnapShot_bool.Custom_End; ++i)
        {
            addEntry(boolSendTableTransform, sendTableColor);
            addEntry(boolReceiveTableTransform, receiveTableColor);
        }

        for (int i = 0; i < (int)eSnapShot_float.Custom_End; ++i)
        {
            addEntry(floatSendTableTransform, sendTableColor);
            addEntry(floatReceiveTableTransform, receiveTableColor);
        }

        for (int i = 0; i < (int)eSnapShot_int.Custom_End; ++i)
        {
            addEntry(intSendTableTransform, sendTableColor);
            addEntry(intReceiveTableTransform, receiveTableColor);
        }

        for (int i = 0; i < (int)eSnapShot_gameObject.Custom_End; ++i)
        {
            addEntry(gameObjectSendTableTransform, sendTableColor);
            addEntry(gameObjectReceiveTableTransform, receiveTableColor);
        }

    }

    void addEntry(Transform parent, Color textColor)
    {
        // The prefab needs a Text component; rows are appended, so child order matches creation
        // order.
        GameObject instanceGO = Instantiate(netSyncDataEntryPrefab);
        instanceGO.transform.parent = parent;
        instanceGO.GetComponent<Text>().color = textColor;
    }

    // Update is called once per frame
    void Update()
    {
        // Later lines win, so if several keys go down in the same frame, the gameObject table is
        // chosen.
        currentEnabledTable = Input.GetKeyDown(keyBool) ? 0 : currentEnabledTable;
        currentEnabledTable = Input.GetKeyDown(keyFloat) ? 1 : currentEnabledTable;
        currentEnabledTable = Input.GetKeyDown(keyInt) ? 2 : currentEnabledTable;
        currentEnabledTable = Input.GetKeyDown(keyGameObject) ? 3 : currentEnabledTable;


        if (Input.GetKeyDown(leftClick))
        {
            // Clicking empty space clears the selection, which hides every table below.
            Collider2D overlapCol = Physics2D.OverlapPoint((Camera.main.ScreenToWorldPoint(Input.mousePosition)), clickSelectTargetLayer);
            currentNetSync = overlapCol != null ? overlapCol.GetComponent<SnapShotNetSync>() : null;
        }

        // Nothing is drawn until both a table is chosen and a character is selected.
        if (currentEnabledTable >= 0 && currentNetSync != null)
        {
            Camera mainCam = Camera.main;
            Vector3 targetWorldPos = currentNetSync.transform.position;
            // The camera is centred on the selected object at z -10, whatever its previous depth.
            targetWorldPos.z = -10;
            mainCam.transform.position = targetWorldPos;
            // Scrolling up zooms in by one unit per scroll step, held between 5 and 30.
            mainCam.orthographicSize = Mathf.Clamp(mainCam.orthographicSize - Input.mouseScrollDelta.y, 5, 30);
            DebugDraw.DrawEllipse(currentNetSync.transform.position, 2.0f, Color.green, 0);

            // Only the chosen type's table is shown; the others are hidden each frame.
            if (currentEnabledTable == 0)
            {
                boolTransform.gameObject.SetActive(true);
                floatTableTransform.gameObject.SetActive(false);
                intTableTransform.gameObject.SetActive(false);
                gameObjectTableTransform.gameObject.SetActive(false);

                for (int i = 0; i < (int)eSnapShot_bool.Custom_End; ++i)
                {
                    string entryName = "";
                    boolNames.TryGetValue((eSnapShot_bool)i, out entryName);

                    // Child i is taken to be the row for enum value i, as laid out in Start.
                    boolSendTableTransform.GetChild(i).GetComponent<Text>().text =
                        entryName + TABS + (currentNetSync.sendBuf_snapShot_b[i] ? "true" : "false");

                    boolReceiveTableTransform.GetChild(i).GetComponent<Text>().text =
                        entryName + TABS + (currentNetSync.receiveBuf_snapShot_b[i] ? "true" : "false");


                }
            }
            else if (currentEnabledTable == 1)
            {
                boolTransform.gameObject.SetActive(false);
                floatTableTransform.gameObject.SetActive(true);
                intTableTransform.gameObject.SetActive(false);
                gameObjectTableTransform.gameObject.SetActive(false);

                for (int i = 0; i < (int)eSnapShot_float.Custom_End; ++i)
                {
                    string entryName = "";
                    floatNames.TryGetValue((eSnapShot_float)i, out entryName);

                    // Floats use default number formatting, so the number of decimals shown varies
                    // with the value.
                    floatSendTableTransform.GetChild(i).GetComponent<Text>().text =
                        entryName + TABS + currentNetSync.sendBuf_snapShot_f[i];

                    floatReceiveTableTransform.GetChild(i).GetComponent<Text>().text =
                        entryName + TABS + currentNetSync.receiveBuf_snapShot_f[i];
                }
            }
            else if (currentEnabledTable == 2)
            {
                boolTransform.gameObject.SetActive(false);
                floatTableTransform.gameObject.SetActive(false);
                intTableTransform.gameObject.SetActive(true);
                gameObjectTableTransform.gameObject.SetActive(false);

                for (int i = 0; i < (int)eSnapShot_int.Custom_End; ++i)
                {
                    string entryName = "";
                    intNames.TryGetValue((eSnapShot_int)i, out entryName);

                    intSendTableTransform.GetChild(i).GetComponent<Text>().text =
                        entryName + TABS + currentNetSync.sendBuf_snapShot_i[i];

                    intReceiveTableTransform.GetChild(i).GetComponent<Text>().text =
                        entryName + TABS + currentNetSync.receiveBuf_snapShot_i[i];
                }
            }
            else
            {
                boolTransform.gameObject.SetActive(false);
                floatTableTransform.gameObject.SetActive(false);
                intTableTransform.gameObject.SetActive(false);
                gameObjectTableTransform.gameObject.SetActive(true);

                for (int i = 0; i < (int)eSnapShot_gameObject.Custom_End; ++i)
                {
                    string entryName = "";
                    gameObjectNames.TryGetValue((eSnapShot_gameObject)i, out entryName);

                    gameObjectSendTableTransform.GetChild(i).GetComponent<Text>().text =
                        entryName + TABS + currentNetSync.sendBuf_snapShot_go[i];
                    
                    gameObjectReceiveTableTransform.GetChild(i).GetComponent<Text>().text =
                        entryName + TABS + currentNetSync.receiveBuf_snapShot_go[i];
                }
            }
        }
        else
        {
            // With no table chosen or nothing selected, every table is hidden.
            boolTransform.gameObject.SetActive(false);
            floatTableTransform.gameObject.SetActive(false);
            intTableTransform.gameObject.SetActive(false);
            gameObjectTableTransform.gameObject.SetActive(false);
        }


    }

    /// <summary>
    /// Two tabs separate each label from its value.
    /// </summary>
    const string TABS = "\t\t";

    /// <summary>
    /// Pushes a line into the console: the last row gets the new string, each other row takes the
    /// text of the row after it, and the first row's old text is lost, e.g. rows a, b, c become b,
    /// c, d after printing d.
    /// </summary>
    public static void printString(string str)
    {
        // Before any instance has run Start, the call only logs a warning.
        if(singleton == null) 
        { 
            Debug.LogWarning("Can't print string. No NetSyncTableDebug in scene!"); 
            return; 
        }

        string temp_prev = "", temp = str;
        // Walks from the last row to the first, carrying each displaced text one row up.
        for(int i = singleton.consoleTransform.childCount-1; i >= 0; --i)
        {
            temp_prev = singleton.consoleTransform.GetChild(i).GetComponent<Text>().text;
            singleton.consoleTransform.GetChild(i).GetComponent<Text>().text = temp;
            temp = temp_prev;
        }

    }
}
