/*
 * Watches the session for errors, inactivity and lost connections. Every log message goes into a
 * rolling history of the last 50 lines, and errors other than excepted ones are sent to analytics
 * with that history, at most once per minute and never twice in a row with the same text. In
 * non-debug builds, 3 minutes without mouse input in the lobby or a room, or leaving a room right
 * after the app was paused, disconnects the player; connection failures and other reported
 * problems also disconnect and show one error popup at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameWatcher : SceneSingleton<GameWatcher>
{
    private const int LogHistoryCapacity = 50;
    private const float ErrorSendDelay = 60f;

    [SerializeField] private GameObject errorPopupPrefab;
    [SerializeField] private float disconnectAfkAfterMin = 3f;

    private GameObject activePopup;
    private bool shouldCheckPlayerAfk;
    /// <summary>
    /// Starts one delay in the past so the first error can be sent at once: at time 0, 0 - (-60) =
    /// 60 is not below 60.
    /// </summary>
    private float latestSentErrorTime = -ErrorSendDelay;
    private string latestHandledErrorMessage;
    /// <summary>
    /// Errors whose message contains any of these strings stay in the history but are not sent.
    /// </summary>
    private string[] ExceptErrors = new string[] {
        "Game full"
    };

    /// <summary>
    /// True from a pause until the next LateUpdate, so a room exit handled in between is treated as
    /// inactivity.
    /// </summary>
    private bool appWasPaused;
    private float afkTimer;
    private float markAsAfkAfter;
    private bool isPlayerAfk;
    private Queue<string> logHistory = new Queue<string>(LogHistoryCapacity);

    protected override void Awake()
    {
        // With the default of 3 minutes this is 180 seconds.
        markAsAfkAfter = disconnectAfkAfterMin * 60f;
        shouldCheckPlayerAfk = !Debug.isDebugBuild;
    }

    private void OnEnable()
    {
        Application.logMessageReceived += Application_logMessageReceived;
        Game.My.Multiplayer.LeftRoom += MultiplayerLeftRoom;
        Game.My.Multiplayer.ConnectionFail += MultiplayerConnectionFail;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= Application_logMessageReceived;
        Game.My.Multiplayer.LeftRoom -= MultiplayerLeftRoom;
        Game.My.Multiplayer.ConnectionFail -= MultiplayerConnectionFail;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus) {
            appWasPaused = true;
        }
    }

    private void Update()
    {
        var gameStage = Game.My.Stage;
        if (gameStage == GameStage.Lobby || gameStage == GameStage.Room) {
            if (shouldCheckPlayerAfk) {
                CheckPlayerAfk();
            }
        }
    }

    private void LateUpdate()
    {
        appWasPaused = false;
    }

    public void ReportLoginFailed()
    {
        CreateErrorPopup(ErrorPopup.ErrorType.LoginFailed, RestartLoader);
    }

    public void ReportPurchaseFailed()
    {
        CreateErrorPopup(ErrorPopup.ErrorType.PurchaseFailed);
    }

    public void ReportCheating()
    {
        DisconnectAndLoadLobby();
        CreateErrorPopup(ErrorPopup.ErrorType.Cheating);
    }

    public void ReportInactiveRoom()
    {
        DisconnectAndLoadLobby();
        CreateErrorPopup(ErrorPopup.ErrorType.InactiveRoom);
    }

    private void Application_logMessageReceived(string message, string stackTrace, LogType type)
    {
        var sb = new StringBuilder();
        sb.Append("[" + System.DateTime.Now + "] ");
        sb.Append("[" + type + "] ");
        sb.Append(message);

        // Drop the oldest entry first so the queue never holds more than 50 lines.
        if (logHistory.Count >= LogHistoryCapacity) {
            logHistory.Dequeue();
        }

        logHistory.Enqueue(sb.ToString());

        if (type == LogType.Error || type == LogType.Exception) {
            foreach (var exceptValue in ExceptErrors) {
                if (message.Contains(exceptValue)) {
                    return;
                }
            }
            if (CanSendErrorInfo(message)) {
                SendErrorInfo(message);
            }
        }
    }

    private void GameServiceError(string message)
    {
        SendErrorInfo(message);
    }

    private void MultiplayerLeftRoom()
    {
        if (appWasPaused) {
            OnDetectAfkPlayer();
        }
    }

    private void MultiplayerConnectionFail(DisconnectCause cause)
    {
        DisconnectAndLoadLobby();
        if (cause == DisconnectCause.MaxCcuReached) {
            CreateErrorPopup(ErrorPopup.ErrorType.TooManyPlayers);
        } else {
            CreateErrorPopup(ErrorPopup.ErrorType.FailedConnect);
        }
    }

    private void CheckPlayerAfk()
    {
        afkTimer += Time.unscaledDeltaTime;

        // Check mouse & keyboard input
        if (Input.GetMouseButtonDown(0) || Input.GetAxisRaw("Mouse X") != 0f || Input.GetAxisRaw("Mouse Y") != 0f) {
            afkTimer = 0f;
            isPlayerAfk = false;
        }

        // isPlayerAfk makes this fire once per idle stretch, for example once after 180 s, until
        // input resets it.
        if (afkTimer > markAsAfkAfter && !isPlayerAfk) {
            isPlayerAfk = true;
            OnDetectAfkPlayer();
        }
    }

    private void OnDetectAfkPlayer()
    {
        // Stage is read before disconnecting so the popup only appears for a player who was in a
        // room, not one in the lobby.
        bool showAfkPopup = Game.My.Stage == GameStage.Room;
        DisconnectAndLoadLobby();
        if (showAfkPopup) {
            CreateErrorPopup(ErrorPopup.ErrorType.AfkPlayer);
        }
    }

    private void CreateErrorPopup(ErrorPopup.ErrorType errorType, System.Action confirmCallback = null)
    {
        // A popup already showing blocks new ones; the reference compares as null once that popup
        // object is destroyed.
        if (activePopup != null) {
            return;
        }

        activePopup = Instantiate(errorPopupPrefab, transform);
        var popup = activePopup.GetComponent<ErrorPopup>();
        popup.Display(errorType, confirmCallback);
    }

    private bool CanSendErrorInfo(string message)
    {
        // An error within 60 s of the last send, or equal to the last sent message, is dropped.
        if (Time.unscaledTime - latestSentErrorTime < ErrorSendDelay) {
            return false;
        }
        if (message == latestHandledErrorMessage) {
            return false;
        }
        return true;
    }

    private void SendErrorInfo(string message)
    {
        latestSentErrorTime = Time.unscaledTime;
        latestHandledErrorMessage = message;

        var sb = new StringBuilder();

        sb.AppendFormat("Error: {0}\n", message);
        sb.AppendFormat("Game Version: {0}\n", Game.My.Version);
        sb.AppendFormat("Game Stage: {0}\n", Game.My.Stage);
        sb.AppendFormat("Device Model: {0}\n", SystemInfo.deviceModel);
        sb.AppendLine();
        sb.Append("Log Histroy:\n");
        foreach (var logRow in logHistory) {
            sb.Append(logRow);
            sb.Append("\n/----------\n");
        }

        Game.My.Analytics.OnLogError(sb.ToString());
    }

    private void RestartLoader()
    {
        SceneManager.LoadScene("Loader");
    }

    private void DisconnectAndLoadLobby()
    {
        Game.My.Multiplayer.Disconnect();
        // In the lobby only the connection is dropped; from a room the Lobby scene is loaded as
        // well.
        if (Game.My.Stage == GameStage.Room) {
            SceneManager.LoadScene("Lobby");
        }
    }
}
