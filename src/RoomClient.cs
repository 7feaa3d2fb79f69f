/*
 * Drives the client side of a multiplayer room. Each frame it reads the room's replicated state to
 * update round timers, the MVP countdown and the respawn lock. It reacts to room events arriving
 * through IRoomHandler by moving between welcome, spectator, player and MVP views. State changes
 * pass through OnRoomStateChanged, which runs exit actions for the previous state before entry
 * actions for the new one. Local deaths and score changes are broadcast as Photon RPCs, and kill
 * rewards are sent by RPC only to the killer or assistant, whose client adds the points to its own
 * properties.
 */
using ExitGames.Client.Photon;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RoomClient : MonoBehaviour, IRoomHandler, ILocalPlayerHandler {
    /// <summary>
    /// Inspector-assigned screen and HUD references; the ones used below are dereferenced without
    /// null checks, so they must be assigned.
    /// </summary>
    [System.Serializable]
    public class UI {
        public GameScreen gameScreen;
        public GameHUD gameHud;
        public SpectatorHUD spectatorHud;
        public ThirdPersonHUD thirdPersonHud;
        public GameFeed gameFeed;
        public Scoreboard scoreboard;
        public MvpScreen mvp;
        public RoomTitlePanel roomTitle;
    }
    /// <summary>
    /// The default value is Welcome, the first member, so the client counts as being in Welcome
    /// view before any switch, and the first SwitchGameView call runs ExitWelcomeView.
    /// </summary>
    private enum GameView {
        Welcome,
        Spectator,
        Player,
        Mvp
    }

    [SerializeField] GameObject loadingCamera;
    [SerializeField] GameObject hunterPrefab;
    [SerializeField] GameObject propPrefab;
    [Space]
    [SerializeField] UI ui;

    PhotonView photonView;
    IGameService gameService;
    IAnalyticsService analyticsService;
    GameView gameView;
    /// <summary>
    /// Null until the first OnRoomStateChanged call, so that call runs only entry actions, with no
    /// exit step.
    /// </summary>
    RoomState? prevRoomState;

    /// <summary>
    /// Read once in StartGame from the local player's "SO" property; when true, the client never
    /// requests to join and only watches.
    /// </summary>
    bool spectateOnly;
    RoomSettings roomSettings;
    RoomMaster roomMaster;
    Room room;
    SpectatorMode spectatorMode;
    IPlayerController playerController;
    HunterPlayerController hunterController;
    PropPlayerController propController;
    PhotonPlayer localPlayer;
    /// <summary>
    /// Counts OnMatchEnd calls during this component's life; EnterMvpView shows the default rate
    /// banner only once it exceeds 1, that is, from the second match end onward.
    /// </summary>
    int matchPlayed;
    /// <summary>
    /// Reset in OnRoundBegin and incremented on each local death.
    /// </summary>
    int deathsPerRound;

    /// <summary>
    /// Caches services and sibling or child components before StartGame runs; LateUpdate depends on
    /// room being set here, and Unity runs Start before the first LateUpdate.
    /// </summary>
    void Start() {
        photonView = GetComponent<PhotonView>();
        gameService = Game.My.Service;
        analyticsService = Game.My.Analytics;
        roomSettings = Game.My.RoomSettings;
        roomMaster = GetComponent<RoomMaster>();
        room = PhotonNetwork.room;
        spectatorMode = GetComponentInChildren<SpectatorMode>();
        hunterController = GetComponentInChildren<HunterPlayerController>();
        propController = GetComponentInChildren<PropPlayerController>();
        localPlayer = PhotonNetwork.player;

        StartGame();
    }

    /// <summary>
    /// Polls the room state every frame instead of waiting for events, so countdowns keep ticking
    /// between state changes.
    /// </summary>
    void LateUpdate() {
        RoomState roomState = room.Get(RoomProps.RoomState,
            RoomState.Idle);
        UpdateRoom(roomState);

        if (spectateOnly)
            UpdateSpectateOnly(roomState);
    }

    /// <summary>
    /// Event on leave game button click.
    /// </summary>
    public void OnLeaveGame() {
        Game.My.Multiplayer.Disconnect();
        SceneManager.LoadScene("Lobby");
    }

    /// <summary>
    /// Event on respawn button click.
    /// </summary>
    public void OnRespawn() {
        // Only sends the request; the respawn itself is confirmed later through OnPlayerRespawned.
        if (CanRespawn())
            roomMaster.RequestRespawn();
    }

    /// <summary>
    /// Event of clicking like button on mvp screen.
    /// </summary>
    public void OnLikeMvp() {
        ReportPlayerLikeMvp();
    }

    /// <summary>
    /// Event of clicking rate button on RateAppBanner.
    /// </summary>
    public void OnRateApp() {
        // The phase is stored before the market opens, so the rate banners' Idle and MvpScreen
        // checks no longer match afterward.
        gameService.SetRateAppPhase(RateAppPhase.Rated);
        Shared.LaunchMarket();
    }

#region Room client events

    void StartGame() {
        spectateOnly = localPlayer.Get("SO",
            defaultValue: false);

        // The title number comes from the room's "NB" property, 0 if absent.
        ui.roomTitle.DisplayRoomTitle(room.Get(
            "NB",
            defaultValue: 0));

        ui.scoreboard.OnGameStarted();

        // 도우미: 캐릭터 선택전 룸의 상태를 메시지로 보여줌.
        OnRoomStateChanged();

        // Spectate-only clients skip the join request; UpdateSpectateOnly moves them into
        // spectator view once a round is active.
        if (spectateOnly) {
            if (Log.level >= LogLevel.Info) Debug.Log("Room: spectate only");
        } else
            roomMaster.RequestJoinToGame();
    }

    /// <summary>
    /// Remaining time is the configured duration minus the time elapsed since a timestamp stored in
    /// the room, measured on the shared PhotonNetwork.time clock. Example: roundTime 180,
    /// RoundRunTime 1000 and network time 1030 give 180 - 30 = 150 seconds displayed. Only the
    /// match-end countdown is clamped at zero.
    /// </summary>
    void UpdateRoom(RoomState roomState) {
        if (roomState == RoomState.RoundBegin) {
            float roundBeginTime = room.Get(RoomProps.RoundBeginTime, 0f);
            float timeDelta = (float) PhotonNetwork.time - roundBeginTime;
            ui.gameHud.DisplayRoundTimeBegin(roomSettings.beginRoundTime - timeDelta);
        } else if (roomState == RoomState.RoundRun) {
            float roundRunTime = room.Get(RoomProps.RoundRunTime, 0f);
            float timeDelta = (float) PhotonNetwork.time - roundRunTime;
            ui.gameHud.DisplayRoundTime(roomSettings.roundTime - timeDelta);
        } else if (roomState == RoomState.RoundEnd) {
            ui.gameHud.DisplayRoundTime(0f);
        } else if (roomState == RoomState.MatchEnd) {
            float endMatchTime = room.Get(RoomProps.MatchEndTime, 0f);
            float timeDelta = (float) PhotonNetwork.time - endMatchTime;
            float secondsToEnd = Mathf.Max(0f, roomSettings.endMatchTime - timeDelta);
            ui.mvp.DisplayCountdown(secondsToEnd);
        }

        // Applies only while spectating. During RoundRun, respawn locks once fewer than 25 seconds
        // remain; with roundTime 180 and 160 seconds elapsed, 20 remain, so it locks. It is
        // unlocked in RoundBegin and locked in every other state.
        if (gameView == GameView.Spectator) {
            if (roomState == RoomState.RoundRun) {
                float roundRunTime = room.Get(RoomProps.RoundRunTime, 0f);
                float timeDelta = (float) PhotonNetwork.time - roundRunTime;
                float roundSeconds = roomSettings.roundTime - timeDelta;
                var lockRespawn = (roundSeconds < 25f);
                ui.spectatorHud.LockRespawn(lockRespawn);
            } else if (roomState == RoomState.RoundBegin) {
                ui.spectatorHud.LockRespawn(false);
            } else {
                ui.spectatorHud.LockRespawn(true);
            }
        }
    }

    /// <summary>
    /// If no player on the local team can be watched yet, nothing changes and the check repeats
    /// next frame.
    /// </summary>
    void UpdateSpectateOnly(RoomState roomState) {
        if (IsRoundActive() &&
            gameView != GameView.Spectator)
        {
            Team team = localPlayer.Get(PlayerProps.Team, Team.Spectators);
            if (spectatorMode.HasPlayersToSpectate(team)) {
                EnterSpectatorView(team);
                ui.spectatorHud.DisplayControls();
            }
        }
    }

    /// <summary>
    /// The new state is read from the room rather than passed in, so every handler that calls this
    /// acts on whatever the room property holds at that moment.
    /// </summary>
    void OnRoomStateChanged() {
        RoomState roomState = room.Get(RoomProps.RoomState,
            RoomState.Idle);

        if (prevRoomState != null)
            FromRoomState(prevRoomState.Value);
        ToRoomState(roomState);

        prevRoomState = roomState;
    }

    /// <summary>
    /// Entry actions for a room state; RoundRun has none.
    /// </summary>
    void ToRoomState(RoomState state) {
        switch (state) {
            case RoomState.Idle:
                EnterWelcomeView();
                break;

            case RoomState.RoundBegin:
                ui.gameFeed.Clear();
                ui.scoreboard.OnRoundBegin();
                break;

            case RoomState.RoundRun:                
                break;

            case RoomState.RoundEnd:
                // Winner comes from the room's "RW" property, Nobody if absent.
                Winner winner = room.Get("RW",
                    Winner.Nobody);
                ui.gameHud.ShowWinner(winner);
                break;

            case RoomState.MatchEnd:
                // The MVP data is parsed from the room's "MP" string array, passing null when the
                // property is absent.
                MvpInfo mvp = MvpInfo.Parse(room.Get<string[]>(
                    "MP",
                    defaultValue: null));
                EnterMvpView(mvp);
                ui.gameFeed.Clear();
                break;

            case RoomState.LevelSwitch:
                // The loading camera turned on in OnNewLevelLoading stays on until
                // FromRoomState(LevelSwitch) turns it off.
                SceneObject<Level>.Current.DeactivateWelcomeCamera();
                break;
        }
    }

    /// <summary>
    /// Exit actions for the state being left; only RoundEnd and LevelSwitch undo anything.
    /// </summary>
    void FromRoomState(RoomState prevState) {
        switch (prevState) {
            case RoomState.Idle:
                break;

            case RoomState.RoundBegin:                
                break;

            case RoomState.RoundRun:
                break;

            case RoomState.RoundEnd:
                ui.gameHud.HideWinner();
                break;

            case RoomState.MatchEnd:
                break;

            case RoomState.LevelSwitch:
                loadingCamera.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// RoundBegin, RoundRun and RoundEnd count as active, whereas IsRoundRunning below accepts only
    /// RoundRun and gates point rewards.
    /// </summary>
    bool IsRoundActive() {
        RoomState roomState = room.Get(RoomProps.RoomState, RoomState.Idle);
        return roomState == RoomState.RoundBegin ||
            roomState == RoomState.RoundRun ||
            roomState == RoomState.RoundEnd;
    }

    bool IsRoundRunning() {
        RoomState roomState = room.Get(RoomProps.RoomState, RoomState.Idle);
        return roomState == RoomState.RoundRun;
    }

    /// <summary>
    /// Needs a positive respawn charge in the profile and a RoundBegin or RoundRun state;
    /// spectate-only clients can never respawn.
    /// </summary>
    bool CanRespawn() {
        if (spectateOnly || gameService.Profile.RespawnCharge <= 0)
            return false;
        RoomState roomState = room.Get(RoomProps.RoomState, RoomState.Idle);
        return roomState == RoomState.RoundBegin ||
            roomState == RoomState.RoundRun;
    }

#endregion

#region Server room handler

    /// <summary>
    /// When the local player joins while still in Welcome view, it spectates its own team if anyone
    /// can be watched. Debug builds fall back to the Spectators team, so the view still leaves
    /// Welcome when there is nobody to watch.
    /// </summary>
    void IRoomHandler.OnPlayerJoinToGame(PhotonPlayer player) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: player 'id{0}' joint to game", player.UserId);

        if (player.IsLocal && gameView == GameView.Welcome) {
            Team team = localPlayer.Get(PlayerProps.Team, Team.Spectators);
            if (spectatorMode.HasPlayersToSpectate(team)) {
                EnterSpectatorView(team);
                ui.spectatorHud.DisplayControls();
            } else if (Debug.isDebugBuild) {
                EnterSpectatorView(Team.Spectators);
                ui.spectatorHud.DisplayControls();
            }
        }

        // The feed announces only other players joining; the scoreboard is updated for every
        // player, including the local one.
        if (!player.IsLocal)
            ui.gameFeed.OnPlayerJoinToGame(player.NickName,
                player.Get(PlayerProps.Team, Team.Spectators), false);
        ui.scoreboard.OnPlayerJoinToGame(player);
    }

    void IRoomHandler.OnPlayerLeftGame(PhotonPlayer player) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: player 'id{0}' left the game", player.UserId);

        var team = player.Get(PlayerProps.Team, Team.Spectators);

        // Players on the Spectators team leave without a feed message.
        if (!player.IsLocal && team != Team.Spectators)
            ui.gameFeed.OnPlayerLeftGame(player.NickName, team, false);
        ui.scoreboard.OnPlayerLeftGame(player);
    }

    void IRoomHandler.OnPlayerRespawned(PhotonPlayer player) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: player 'id{0}' respawned", player.UserId);

        // The charge is used up only when the respawn is confirmed, not when OnRespawn sends the
        // request.
        if (player.IsLocal)
            gameService.ConsumeRespawnCharge();

        ui.gameFeed.OnPlayerRespawned(player.NickName,
            player.Get(PlayerProps.Team, Team.Spectators),
            player.IsLocal);
        ui.scoreboard.OnPlayerRespawned(player);
    }

    void IRoomHandler.OnRoomIdle() {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: round idle");
        OnRoomStateChanged();
    }

    void IRoomHandler.OnRoundBegin() {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: round begin");
        OnRoomStateChanged();
        // Reset after the state handling, so it counts deaths from this round's begin onward.
        deathsPerRound = 0;

        Team team = localPlayer.Get<Team>(PlayerProps.Team,
            Team.Spectators);
        analyticsService.OnRoundBegin(team.ToAnalytics());
    }

    void IRoomHandler.OnRoundRun() {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: round run");
        OnRoomStateChanged();
    }

    void IRoomHandler.OnRoundEnd() {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: round end");
        OnRoomStateChanged();

        Winner winner = room.Get("RW",
            Winner.Nobody);
        analyticsService.OnRoundEnd(winner.ToAnalytics());
    }

    void IRoomHandler.OnMatchEnd() {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: match end");
        // Incremented before OnRoomStateChanged so that EnterMvpView already sees this match; on
        // the first match end the count is 1.
        matchPlayed++;
        OnRoomStateChanged();

		analyticsService.OnMatchEnd();
    }

    void IRoomHandler.OnNewLevelLoading() {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: new level loading");

        // Shown while the next level loads; FromRoomState turns it off when the room leaves
        // LevelSwitch.
        loadingCamera.SetActive(true);
        SceneObject<Level>.Current.MvpRoom.Hide();
    }

    void IRoomHandler.OnLevelSwitched() {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: level switched");
        OnRoomStateChanged();
    }

    void IRoomHandler.OnOvertime(float time) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: overtime '{0}'", time);
        ui.gameHud.DisplayOvertime(time);
    }

    void IRoomHandler.OnAutoTeamBalance() {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: auto team balance");
    }

#endregion

#region Player events

    void ReportHunterDied() {
        // Each Report method sends the local player as the subject to PhotonTargets.All, so the
        // sender also runs the handler and updates its own feed and scoreboard.
        photonView.RPC("OnHunterDied", PhotonTargets.All, localPlayer);
    }

    [PunRPC]
    void OnHunterDied(PhotonPlayer hunter) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: hunter 'id{0}' died", hunter.UserId);
        OnPlayerDied(hunter);
        ui.gameFeed.OnPlayerDied(hunter.NickName, Team.Hunters, hunter.IsLocal);
    }

    void ReportPropDied() {
        photonView.RPC("OnPropDied", PhotonTargets.All, localPlayer);
    }

    [PunRPC]
    void OnPropDied(PhotonPlayer prop) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: prop 'id{0}' died", prop.UserId);
        OnPlayerDied(prop);
        ui.gameFeed.OnPlayerDied(prop.NickName, Team.Props, prop.IsLocal);
    }

    void ReportPropKilledBy(PhotonPlayer hunter, DamageType damageType) {
        photonView.RPC("OnPropKilled", PhotonTargets.All, localPlayer, hunter, damageType);
    }

    [PunRPC]
    void OnPropKilled(PhotonPlayer prop, PhotonPlayer killer, DamageType damageType) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: prop 'id{0}' has been killed 'id{1}'",
            prop.UserId, killer.UserId);
        OnPlayerDied(prop);

        // The feed entry is highlighted when the local client is the victim or the killer.
        ui.gameFeed.OnPropKilled(prop.NickName, killer.NickName, damageType,
            prop.IsLocal || killer.IsLocal);
    }

    void ReportPropKilledBy(PhotonPlayer hunter, PhotonPlayer assistant,
        DamageType damageType)
    {
        photonView.RPC("OnPropKilled", PhotonTargets.All, 
            localPlayer, hunter, assistant, damageType);
    }

    [PunRPC]
    void OnPropKilled(PhotonPlayer prop, PhotonPlayer killer,
        PhotonPlayer assistant, DamageType damageType)
    {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: prop 'id{0}' has been killed 'id{1}' and 'id{2}'",
            prop.UserId, killer.UserId, assistant.UserId);
        OnPlayerDied(prop);

        ui.gameFeed.OnPropKilled(prop.NickName, killer.NickName, assistant.NickName,
            damageType,
            prop.IsLocal || killer.IsLocal || assistant.IsLocal);
    }

    void OnPlayerDied(PhotonPlayer player) {
        ui.scoreboard.OnPlayerDied(player);
    }

    void ReportPlayerScoreChanged(int score) {
        photonView.RPC("OnPlayerScoreChanged", PhotonTargets.All,
            localPlayer, score);
    }

    [PunRPC]
    void OnPlayerScoreChanged(PhotonPlayer player, int score) {
        ui.scoreboard.OnPlayerScoreChanged(player, score);
    }

    void ReportPlayerLikeMvp() {
        photonView.RPC("OnPlayerLikeMvp", PhotonTargets.All,
            localPlayer);
    }

    [PunRPC]
    void OnPlayerLikeMvp(PhotonPlayer player) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: player 'id{0}' like mvp", player.UserId);
        ui.mvp.OnPlayerGotLike();
    }

#endregion

#region Local player handler

    void IRoomHandler.OnSpawnHunter(Vector3 position, float rotation) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: spawn hunter at '{0}'", position);

        // Skin and weapon come from the local player's "SK" and "WN" properties (null if absent);
        // rotation travels in the instantiation data while the object spawns with identity
        // rotation.
        var hunterData = new HunterData() {
            nickname = localPlayer.NickName,
            skin = localPlayer.Get<string>("SK", null),
            weapon = localPlayer.Get<string>("WN", null),
            rotation = rotation
        };
        var playerInstance = PhotonNetwork.Instantiate(hunterPrefab.name,
            position, Quaternion.identity, 0, hunterData.ToArray()) as GameObject;
        playerInstance.name = "Local Hunter Player";

        OnLocalPlayerSpawned(hunterController, playerInstance);
    }


    void IRoomHandler.OnSpawnProp(int propItemId) {
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: spawn prop as 'id{0}'", propItemId);

        var propData = new PropData() {
            nickname = localPlayer.NickName,
            propItemId = propItemId
        };
        // Props spawn at the origin, and only the prop item id goes into the instantiation data.
        var playerInstance = PhotonNetwork.Instantiate(propPrefab.name,
            Vector3.zero, Quaternion.identity, 0, propData.ToArray()) as GameObject;
        playerInstance.name = "Local Prop Player";

        OnLocalPlayerSpawned(propController, playerInstance);
    }

    /// <summary>
    /// Each local-death callback switches this client to spectator view first and then broadcasts
    /// the death.
    /// </summary>
    void ILocalPlayerHandler.OnHunterSuicidedBy(PropItem propItem) {
        OnLocalPlayerDied();
        ReportHunterDied();
    }

    void ILocalPlayerHandler.OnPropDiedFrom(DamageType damageType) {
        OnLocalPlayerDied();
        ReportPropDied();
    }

    void ILocalPlayerHandler.OnPropKilledBy(PhotonPlayer hunter, DamageType damageType) {
        OnLocalPlayerDied();
        ReportPropKilledBy(hunter, damageType);
    }

    void ILocalPlayerHandler.OnPropKilledBy(PhotonPlayer hunter, PhotonPlayer assistant,
        DamageType damageType)
    {
        OnLocalPlayerDied();
        ReportPropKilledBy(hunter, assistant, damageType);
    }

    void OnLocalPlayerSpawned(IPlayerController controller,
        GameObject playerInstance)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: local player spawned");

        EnterPlayerView(controller, playerInstance);
        analyticsService.OnPlayerSpawned();
    }

    /// <summary>
    /// Marks the local player as not alive, moves to spectator view on its own team and shows the
    /// caught message for props; spectator controls appear only after a 4 second pause.
    /// </summary>
    void OnLocalPlayerDied() {
        if (Log.level >= LogLevel.Info) Debug.Log("Room: local player died");

        localPlayer.Set(PlayerProps.IsAlive, false);
        deathsPerRound++;

        var team = localPlayer.Get(PlayerProps.Team,
            Team.Spectators);
        EnterSpectatorView(team);
        if (team == Team.Props)
            ui.spectatorHud.DisplayPropCaught();

        StartCoroutine(PauseAfterDeath(4f));
		analyticsService.OnPlayerDied();
    }

    /// <summary>
    /// Rewards count only during RoundRun and are sent by the dying client to the killer alone,
    /// whose client adds them through OnKillingReward.
    /// </summary>
    void ILocalPlayerHandler.GiveKillingRewardTo(PhotonPlayer killer, int points) {
        if (IsRoundRunning())
            SendKillingRewardTo(killer, points);
    }

    void ILocalPlayerHandler.GiveKillingAssistRewardTo(PhotonPlayer assistant, int points) {
        if (IsRoundRunning())
            SendKillingAssistRewardTo(assistant, points);
    }

    void ILocalPlayerHandler.GiveSurvivalReward(int points) {
        if (IsRoundRunning())
            AddPoints(points);
    }

    /// <summary>
    /// Realtime waiting keeps the delay independent of Time.timeScale.
    /// </summary>
    IEnumerator PauseAfterDeath(float delay) {
        yield return new WaitForSecondsRealtime(delay);
        ui.spectatorHud.DisplayControls();
    }

    void SendKillingRewardTo(PhotonPlayer killer, int points) {
        photonView.RPC("OnKillingReward", killer, localPlayer, points);
    }

    /// <summary>
    /// Runs only on the killer's client, so AddPoints changes the killer's own properties.
    /// </summary>
    [PunRPC]
    void OnKillingReward(PhotonPlayer killed, int points) {
        AddPoints(points);
    }

    void SendKillingAssistRewardTo(PhotonPlayer assistant, int points) {
        photonView.RPC("OnKillingAssistReward", assistant, localPlayer, points);
    }

    [PunRPC]
    void OnKillingAssistReward(PhotonPlayer killed, int points) {
        AddPoints(points);
    }

    /// <summary>
    /// Adds the points to both "SC" and "SM", starting from their current values (0 if absent).
    /// Example: SC 40, SM 120 and points 10 store 50 and 130, then the new SC value is broadcast to
    /// every scoreboard.
    /// </summary>
    void AddPoints(int points) {
        int currentScore = localPlayer.Get<int>("SC", 0);
        int currentMatchScore = localPlayer.Get<int>("SM", 0);

        var customProps = new Hashtable {
            { "SC", currentScore + points },
            { "SM", currentMatchScore + points }
        };
        localPlayer.SetCustomProperties(customProps, null, false);

        ReportPlayerScoreChanged(currentScore + points);
    }

#endregion

#region View

    /// <summary>
    /// Each Enter method calls SwitchGameView first, so the previous view's exit routine runs
    /// before the new view sets itself up.
    /// </summary>
    void EnterWelcomeView() {
        SwitchGameView(GameView.Welcome);

        SceneObject<Level>.Current.ActivateWelcomeCamera();

        ui.thirdPersonHud.Hide();
        ui.gameHud.Hide();
    }

    void ExitWelcomeView() {
        SceneObject<Level>.Current.DeactivateWelcomeCamera();
        // Leaving Welcome shows the third-person HUD that EnterWelcomeView hid.
        ui.thirdPersonHud.Show();
    }

    void EnterSpectatorView(Team spectatorTeam) {
        SwitchGameView(GameView.Spectator);

        spectatorMode.SpectatorTeam = spectatorTeam;
        ui.thirdPersonHud.SpectatorTeam = spectatorTeam;
        spectatorMode.Activate();

        ui.spectatorHud.Show();
        ui.gameHud.Show();
    }

    void ExitSpectatorView() {
        spectatorMode.Deactivate();
        ui.spectatorHud.Hide();
    }

    /// <summary>
    /// The controller is stored so ExitPlayerView can deactivate it. The spectator camera follows
    /// the local instance, and the HUD team is taken from the player kind.
    /// </summary>
    void EnterPlayerView(IPlayerController controller, GameObject playerInstance) {
        SwitchGameView(GameView.Player);

        playerController = controller;
        playerController.ActivateFor(playerInstance);

        var playerInGame = playerInstance.GetComponent<IPlayerInGame>();
        spectatorMode.SpectatePlayer(playerInGame);

        if (playerInGame.Kind == PlayerKind.Hunter)
            ui.thirdPersonHud.SpectatorTeam = Team.Hunters;
        else if (playerInGame.Kind == PlayerKind.Prop)
            ui.thirdPersonHud.SpectatorTeam = Team.Props;

        ui.gameHud.Show();
    }

    void ExitPlayerView() {
        playerController.Deactivate();
        playerController = null;
    }

    void EnterMvpView(MvpInfo mvpInfo) {
        SwitchGameView(GameView.Mvp);

        ui.gameHud.Hide();

        // The local player won when its UserId equals the MVP's playerId.
        bool localPlayerWon = localPlayer.UserId == mvpInfo.playerId;
        ui.mvp.ShowMvp(mvpInfo, localPlayerWon);

        // New players and the master client never see the rate prompt. With phase Idle and more
        // than one match played, the default banner appears and the phase becomes MvpScreen.
        // Otherwise a local win in phase Idle or MvpScreen shows the best-player banner. Example:
        // a first match end that the local player wins leaves matchPlayed at 1, so the best-player
        // banner is shown.
        bool allowToRate = !gameService.Profile.IsNewPlayer
            && !PhotonNetwork.isMasterClient;
        if (allowToRate) {
            if (gameService.Profile.RateAppPhase == RateAppPhase.Idle
                && matchPlayed > 1)
            {
                gameService.SetRateAppPhase(RateAppPhase.MvpScreen);
                ui.mvp.RateAppBanner.ShowDefault();
            } else if (localPlayerWon) {
                if (gameService.Profile.RateAppPhase == RateAppPhase.Idle
                    || gameService.Profile.RateAppPhase == RateAppPhase.MvpScreen) {
                    gameService.SetRateAppPhase(RateAppPhase.BestPlayer);
                    ui.mvp.RateAppBanner.ShowYouAreBest();
                }
            }
        }

        // Guards against no current Level; ExitMvpView uses the same check.
        if (SceneObject<Level>.Current != null) {
            SceneObject<Level>.Current.MvpRoom.Show();
            SceneObject<Level>.Current.MvpRoom.DisplayMvp(mvpInfo);
        }
    }

    void ExitMvpView() {
        ui.mvp.Hide();
        if (SceneObject<Level>.Current != null)
            SceneObject<Level>.Current.MvpRoom.Hide();
    }

    /// <summary>
    /// The new value is stored before the old view's exit runs. Switching to the view already shown
    /// still runs its exit; Spectator to Spectator deactivates spectator mode, and
    /// EnterSpectatorView then reactivates it.
    /// </summary>
    void SwitchGameView(GameView value) {
        GameView prevGameView = gameView;
        gameView = value;
        if (Log.level >= LogLevel.Info) Debug.LogFormat("Room: switch game view from '{0}' to '{1}'",
            prevGameView, gameView);

        switch (prevGameView) {
            case GameView.Welcome:
                ExitWelcomeView();
                break;

            case GameView.Spectator:
                ExitSpectatorView();
                break;

            case GameView.Player:
                ExitPlayerView();
                break;

            case GameView.Mvp:
                ExitMvpView(); 
                break;
        }
    }

#endregion
}
