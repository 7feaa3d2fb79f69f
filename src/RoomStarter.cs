/*
 * Marks the game as being in a room, reports room join and leave to analytics, and additively
 * loads the level scene named by the room's Level property, showing loadingCamera until the load
 * finishes and then enabling activateAfterStarted. Debug builds without a connection connect
 * first, join a shared test room with a default player profile, and only then load the level.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoomStarter : MonoBehaviour {
    [SerializeField] private GameObject loadingCamera;
    [SerializeField] private GameObject activateAfterStarted;

    private void Awake() {
        Game.My.Stage = GameStage.Room;

        Game.My.Analytics.OnJoinToRoom();
    }

    private void OnDestroy() {
        Game.My.Analytics.OnLeaveRoom();
    }

    private void Start() {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        loadingCamera.SetActive(true);

        if (Debug.isDebugBuild) {
            DebugMode();
        }
        else {
            StartGame();
        }
    }

    private void StartGame() {
        if (Log.level >= LogLevel.Debug) {
            Debug.Log("Room starting");
        }

        // Without a connection the room properties can't be read, and the loading camera stays on.
        if (!PhotonNetwork.connected) {
            Debug.LogError("No connection to the server!");
            return;
        }

        var level = PhotonNetwork.room.Get<string>(RoomProps.Level);
        if (Log.level >= LogLevel.Debug) {
            Debug.LogFormat("Load level '{0}'", level);
        }

        // The handler unsubscribes itself, so only this first level load is handled.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        SceneManager.LoadScene(level, LoadSceneMode.Additive);
    }

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode) {
        if (Log.level >= LogLevel.Debug) {
            Debug.LogFormat("Level '{0}' loaded", scene.name);
        }

        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;

        // Resumes the Photon message dispatch paused in OnJoinedRoom, so messages that arrived
        // during the load are handled only once the level exists.
        PhotonNetwork.isMessageQueueRunning = true;

        loadingCamera.SetActive(false);

        activateAfterStarted.SetActive(true);
    }

    private void DebugMode() {
        // Online and connected: start directly. Online but unconnected: connect, continuing
        // through OnJoinedLobby and OnJoinedRoom. Offline: just drop the loading camera.
        if (PhotonNetwork.connected && !PhotonNetwork.offlineMode) {
            StartGame();
        }
        else if (!PhotonNetwork.offlineMode) {
            PhotonNetwork.ConnectUsingSettings("test");
        }
        else {
            loadingCamera.SetActive(false);
        }
    }

    private void OnJoinedLobby() {
        if (Log.level >= LogLevel.Debug) {
            Debug.Log("Joined to lobby");
        }

        StartRoom();
    }

    private void StartRoom() {
        Debug.Log("Start room");

        InitializePlayer(PhotonNetwork.player);

        var roomProps = new ExitGames.Client.Photon.Hashtable();
        // Random.Range with ints excludes the upper bound, so NB lies in 100 to 999.
        roomProps["NB"] = Random.Range(100, 1000);
        // The room opens on the first configured level in Idle, the state RoomMaster starts its
        // cycle from.
        roomProps[RoomProps.Level] = Game.My.RoomSettings.levels[0];
        roomProps[RoomProps.RoomState] = RoomState.Idle;
        var roomOptions = new RoomOptions {
            PublishUserId = true,
            MaxPlayers = (byte)Game.My.RoomSettings.maxPlayers,
            CustomRoomProperties = roomProps
        };
        PhotonNetwork.JoinOrCreateRoom("Test Room", roomOptions, TypedLobby.Default);
    }

    private void OnJoinedRoom() {
        Debug.Log("Joined to room");

        PhotonNetwork.isMessageQueueRunning = false;

        StartGame();
    }

    private void InitializePlayer(PhotonPlayer player) {
        Debug.Log("Prepare debug player");

        // These keys match those RoomMaster reads: SM for MVP selection, and SK, PS and WN copied
        // into MvpInfo.
        var props = new ExitGames.Client.Photon.Hashtable {
            {"SO", false},
            {PlayerProps.Team, Team.Spectators},
            {PlayerProps.IsAlive, false},
            {"SC", 0},
            {"SM", 0},
            {"AV", Game.My.Service.Profile.Avatar},
            {"SK", Game.My.Service.Profile.Skin},
            {"PS", Game.My.Service.Profile.Pose},
            {"WN", Game.My.Service.Profile.Weapon}
        };
        player.NickName = "Player_" + PhotonNetwork.player.UserId.Substring(0, 8);
        player.SetCustomProperties(props);
    }
}
