/*
 * Runs the room's round cycle on the master client: each frame UpdateRoom reads the room state
 * and, once its timer or condition is met, moves Idle to RoundBegin to RoundRun to RoundEnd, then
 * to another round (or Idle) or, every roundsInMatch rounds, to MatchEnd and possibly LevelSwitch.
 * State, PhotonNetwork.time stamps and counters live in room custom properties, so whichever
 * client is master reads them from there. Each transition writes its properties, then an RPC to
 * all clients forwards the event to IRoomHandler. Clients ask the master to join or respawn
 * through RPCs.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RoomMaster : MonoBehaviour {
    private PhotonView photonView;
    private PropsSynchronizer propsSynchronizer;
    private PlayersSpawner playersSpawner;
    private IRoomHandler roomHandler;
    private Room room;
    private RoomSettings roomSettings;
    /// <summary>
    /// Name of the level scene loaded on this client; IsLevelSwitched compares it with the room's
    /// Level property.
    /// </summary>
    private string currentLevel;
    /// <summary>
    /// Stays true from RequestJoinToGame until this client receives OnPlayerJoinToGame for itself,
    /// so the request can be resent to a new master.
    /// </summary>
    private bool requestedJoinToGame;

    private void Start() {
        photonView = GetComponent<PhotonView>();
        propsSynchronizer = GetComponent<PropsSynchronizer>();
        playersSpawner = GetComponent<PlayersSpawner>();
        roomHandler = GetComponent<IRoomHandler>();

        room = PhotonNetwork.room;
        roomSettings = Game.My.RoomSettings;

        currentLevel = room.Get<string>(RoomProps.Level);

        // Registers the loaded level's props for sync; LevelSwitching repeats this after loading a
        // new level.
        propsSynchronizer.SetPropsToSync(SceneObject<Level>.Current.Props);
    }

    private void Update() {
        // Only the master advances the cycle; other clients follow through room properties and
        // RPCs.
        if (PhotonNetwork.isMasterClient) {
            UpdateRoom(room);
        }
    }

    public void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
        // A request sent to the departed master may never have been answered, so it is sent again
        // to the new one.
        if (requestedJoinToGame) {
            SendRequestJoinToGame();
        }
    }

    private void OnPhotonPlayerDisconnected(PhotonPlayer player) {
        roomHandler.OnPlayerLeftGame(player);
    }

    private void UpdateRoom(Room room) {
        // A room without the property counts as Idle. At most one transition happens per call.
        var state = room.Get(RoomProps.RoomState, RoomState.Idle);

        if (state == RoomState.Idle) {
            if (CanBeginNewRound()) {
                BeginNewRound(room);
            }
        }
        else if (state == RoomState.RoundBegin) {
            if (IsRoundBegan(room)) {
                RunRound(room);
            }
        }
        else if (state == RoomState.RoundRun) {
            if (IsRoundCameToEnd(room)) {
                EndRound(room);
            }
        }
        else if (state == RoomState.RoundEnd) {
            if (IsRoundEnded()) {
                if (IsMatchCameToEnd(room)) {
                    EndMatch(room);
                }
                else {
                    BeginNewRoundOrIdle(room);
                }
            }
        }
        else if (state == RoomState.MatchEnd) {
            if (IsMatchEnded(room)) {
                // With a single configured level the next match starts on the same level without a
                // LevelSwitch.
                if (HasLevelsToSwitch()) {
                    SwitchLevel();
                }
                else {
                    BeginNewRoundOrIdle(room);
                }
            }
        }
        else if (state == RoomState.LevelSwitch) {
            // Waits until this client's own LevelSwitching has finished and updated currentLevel.
            if (IsLevelSwitched(room)) {
                BeginNewRoundOrIdle(room);
            }
        }
    }

    private void SwitchRoomToIdle(Room room) {
        if (Log.level >= LogLevel.Debug) {
            Debug.Log("Master: switch room to idle");
        }

        room.Set(RoomProps.RoomState, RoomState.Idle);

        photonView.RPC("OnRoomIdle", PhotonTargets.All);
        // Flushes the queued property change and RPC now instead of at the next regular send.
        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    private void OnRoomIdle() {
        roomHandler.OnRoomIdle();
    }

    private bool CanBeginNewRound() {
        var hunters = 0;
        var props = 0;
        foreach (var player in PhotonNetwork.playerList) {
            var team = player.Get(PlayerProps.Team, Team.Spectators);
            if (team == Team.Hunters) {
                ++hunters;
            }
            else if (team == Team.Props) {
                ++props;
            }
        }
        // Spectators don't count; one player on either team is enough to start.
        return hunters > 0 || props > 0;
    }

    private void BeginNewRound(Room room) {
        if (Log.level >= LogLevel.Debug) {
            Debug.Log("Master: begin new round");
        }

        // All values go out in one SetCustomProperties call. RD is the round counter (missing
        // means 0, so the first round is 1), and PA records the player count that WhoWon checks
        // later.
        var values = new ExitGames.Client.Photon.Hashtable {
            {RoomProps.RoomState, RoomState.RoundBegin},
            {RoomProps.RoundBeginTime, (float) PhotonNetwork.time},
            {"PA", PhotonNetwork.playerList.Length},
            {"RD", room.Get("RD", 0) + 1}
        };
        room.SetCustomProperties(values);

        // cleanup players from previous round
        foreach (var player in PhotonNetwork.playerList) {
            // Removes every object left from the previous round before the spawner creates new
            // ones.
            PhotonNetwork.DestroyPlayerObjects(player);
        }

        propsSynchronizer.PrepareForNewRound();

        photonView.RPC("OnRoundBegin", PhotonTargets.All);
        playersSpawner.SpawnPlayersAtStart();

        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    private void OnRoundBegin() {
        roomHandler.OnRoundBegin();
    }

    private bool IsRoundBegan(Room room) {
        var beginTime = room.Get(RoomProps.RoundBeginTime, 0f);
        // Example: beginRoundTime 5 and a begin time of 100 gives RoundRun once the network time
        // reaches 105.
        var dt = (float)PhotonNetwork.time - beginTime;
        return dt >= roomSettings.beginRoundTime;
    }

    private void RunRound(Room room) {
        if (Log.level >= LogLevel.Debug) {
            Debug.Log("Master: run round");
        }

        var values = new ExitGames.Client.Photon.Hashtable {
            {RoomProps.RoomState, RoomState.RoundRun},
            {RoomProps.RoundRunTime, (float) PhotonNetwork.time}
        };
        room.SetCustomProperties(values);

        photonView.RPC("OnRoundRun", PhotonTargets.All);
        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    private void OnRoundRun() {
        roomHandler.OnRoundRun();
    }

    private bool IsRoundCameToEnd(Room room) {
        var runTime = room.Get(RoomProps.RoundRunTime, 0f);
        var dt = (float)PhotonNetwork.time - runTime;
        // The time limit alone ends the round; the team checks below apply only when
        // endRoundIfNoOneAlive is set.
        if (dt >= roomSettings.roundTime) {
            return true;
        }

        if (roomSettings.endRoundIfNoOneAlive) {
            var hunters = 0;
            var props = 0;
            var huntersAlive = 0;
            var propsAlive = 0;
            foreach (var player in PhotonNetwork.playerList) {
                var team = player.Get(PlayerProps.Team, Team.Spectators);
                if (team == Team.Hunters) {
                    ++hunters;
                }
                else if (team == Team.Props) {
                    ++props;
                }

                var alive = player.Get(PlayerProps.IsAlive, false);
                if (alive && team == Team.Hunters) {
                    ++huntersAlive;
                }
                else if (alive && team == Team.Props) {
                    ++propsAlive;
                }
            }
            // Ends when a team with players has none alive, or when more than one player is
            // present and all are on one team. A lone hunter with no props keeps playing until the
            // timer runs out, since none of the four conditions holds.
            if ((hunters > 0 && huntersAlive == 0) ||
                (props > 0 && propsAlive == 0) ||
                (hunters > 1 && props == 0) ||
                (props > 1 && hunters == 0)) {
                return true;
            }
        }

        return false;
    }

    private bool IsRoundEnded() {
        var endTime = room.Get(RoomProps.RoundEndTime, 0f);
        var dt = (float) PhotonNetwork.time - endTime;
        return dt >= roomSettings.endRoundTime;
    }

    private void EndRound(Room room) {
        if (Log.level >= LogLevel.Debug) {
            Debug.Log("Master: end round");
        }

        var values = new ExitGames.Client.Photon.Hashtable {
            {RoomProps.RoomState, RoomState.RoundEnd},
            {RoomProps.RoundEndTime, (float) PhotonNetwork.time}
        };
        // The winner is taken now, from the alive flags at the moment the round stops, and stored
        // under RW together with the state change.
        var winner = WhoWon();
        values.Add("RW", winner);
        room.SetCustomProperties(values);
        
        photonView.RPC("OnRoundEnd", PhotonTargets.All);
        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    private void OnRoundEnd() {
        roomHandler.OnRoundEnd();
    }

    private bool IsMatchCameToEnd(Room room) {
        var round = room.Get("RD", 0);
        // The round > 0 guard matters because 0 % n is 0. With roundsInMatch 3, the match ends
        // after rounds 3, 6, 9 and so on.
        return round > 0 && round % roomSettings.roundsInMatch == 0;
    }

    private bool IsMatchEnded(Room room) {
        var endTime = room.Get(RoomProps.MatchEndTime, 0f);
        var dt = (float)PhotonNetwork.time - endTime;
        return dt >= roomSettings.endMatchTime;
    }

    private void EndMatch(Room room) {
        if (Log.level >= LogLevel.Debug) {
            Debug.Log("Master: end match");
        }

        var values = new ExitGames.Client.Photon.Hashtable {
            {RoomProps.RoomState, RoomState.MatchEnd},
            {RoomProps.MatchEndTime, (float) PhotonNetwork.time}
        };

        // The MVP is the player with the highest SM score, sent as an array in the same property
        // update.
        var mvp = SelectMatchMvp();
        values.Add("MP", mvp.ToArray());

        room.SetCustomProperties(values);

        // Every player is marked dead, has SM reset to 0 so the next match scores from zero, and
        // loses their network objects.
        foreach (var player in PhotonNetwork.playerList) {
            var props = new ExitGames.Client.Photon.Hashtable {
                {PlayerProps.IsAlive, false},
                {"SM", 0}
            };
            player.SetCustomProperties(props);

            PhotonNetwork.DestroyPlayerObjects(player);
        }

        photonView.RPC("OnMatchEnd", PhotonTargets.All);
        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    private void OnMatchEnd() {
        roomHandler.OnMatchEnd();
    }

    private bool IsLevelSwitched(Room room) {
        var level = room.Get<string>(RoomProps.Level);
        // The master's currentLevel changes only after its scene load completes, so the next round
        // waits for that.
        return currentLevel == level;
    }

    private void BeginNewRoundOrIdle(Room room) {
        if (CanBeginNewRound()) {
            // Teams are swapped at each new round when more than one player is in the room, then
            // rebalanced if they differ by two or more.
            if (room.PlayerCount > 1) {
                SwapPlayersTeam();
            }

            if (CheckIfNeedTeamsBalance()) {
                AutoTeamBalance();
            }

            BeginNewRound(room);
        }
        else {
            SwitchRoomToIdle(room);
        }
    }

    public void RequestJoinToGame() {
        requestedJoinToGame = true;
        SendRequestJoinToGame();
    }

    private void SendRequestJoinToGame() {
        photonView.RPC("OnRequestJoinToGame", PhotonTargets.MasterClient, PhotonNetwork.player);
    }

    [PunRPC]
    private void OnRequestJoinToGame(PhotonPlayer player, PhotonMessageInfo info) {
        // Ignores requests whose player argument differs from the real sender, so a client can
        // only request for itself.
        if (!Equals(player, info.sender)) {
            return;
        }

        JoinPlayerToGame(player);
    }

    private void JoinPlayerToGame(PhotonPlayer player) {
        if (Log.level >= LogLevel.Debug) {
            Debug.LogFormat("Master: player 'id{0}' join to game", player.UserId);
        }

        var team = player.Get(PlayerProps.Team, Team.Spectators);
        // Only spectators are placed; a player already on a team is left as is.
        if (team != Team.Spectators) {
            return;
        }

        SelectTeamFor(player);

        photonView.RPC("OnPlayerJoinToGame", PhotonTargets.All, player);
    }

    [PunRPC]
    private void OnPlayerJoinToGame(PhotonPlayer player) {
        if (player.IsLocal) {
            requestedJoinToGame = false;
        }

        roomHandler.OnPlayerJoinToGame(player);
    }

    private void SelectTeamFor(PhotonPlayer player) {
        var hunters = TeamUtility.CountPlayersIn(Team.Hunters);
        var props = TeamUtility.CountPlayersIn(Team.Props);

        // The smaller team gets the player: 2 hunters and 3 props gives Hunters, and equal teams
        // use preferedTeam.
        var team = roomSettings.preferedTeam;
        if (hunters < props) {
            team = Team.Hunters;
        }
        else if (props < hunters) {
            team = Team.Props;
        }

        player.Set(PlayerProps.Team, team);
    }

    public void RequestRespawn() {
        photonView.RPC("OnRequestRespawn", PhotonTargets.MasterClient, PhotonNetwork.player);
    }

    [PunRPC]
    private void OnRequestRespawn(PhotonPlayer player, PhotonMessageInfo info) {
        if (!Equals(player, info.sender)) {
            return;
        }

        var alive = player.Get(PlayerProps.IsAlive, false);
        // Living players are not respawned.
        if (alive) {
            return;
        }
        
        var team = player.Get(PlayerProps.Team, Team.Spectators);
        var state = room.Get(RoomProps.RoomState, RoomState.Idle);
        // A prop respawning late in a running round stretches the round. Example: roundTime 300,
        // overtime 30 and 290 elapsed leave 10 seconds, so overtime is 20 and RoundRunTime moves
        // 20 later, leaving 30 seconds; Max(0) keeps a negative remainder from adding more than
        // the overtime value.
        if (team == Team.Props && state == RoomState.RoundRun) {
            var roundRunTime = room.Get(RoomProps.RoundRunTime, 0f);
            var elapsed = (float) PhotonNetwork.time - roundRunTime;
            var roundTimeLeft = roomSettings.roundTime - elapsed;
            if (roundTimeLeft < roomSettings.overtime) {
                var overtime = roomSettings.overtime - Mathf.Max(0f, roundTimeLeft);
                room.Set(RoomProps.RoundRunTime, roundRunTime + overtime);

                photonView.RPC("OnOvertime", PhotonTargets.All, overtime);
            }
        }

        playersSpawner.RespawnPlayer(player);

        photonView.RPC("OnPlayerRespawned", PhotonTargets.All, player);

        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    private void OnOvertime(float time) {
        roomHandler.OnOvertime(time);
    }

    [PunRPC]
    private void OnPlayerRespawned(PhotonPlayer player) {
        roomHandler.OnPlayerRespawned(player);
    }

    private void SwitchLevel() {
        var nextLevel = GetNextLevel();

        if (Log.level >= LogLevel.Debug) {
            Debug.LogFormat("Master: switch level to '{0}'", nextLevel);
        }

        var values = new ExitGames.Client.Photon.Hashtable {
            {RoomProps.Level, nextLevel},
            {RoomProps.RoomState, RoomState.LevelSwitch}
        };
        room.SetCustomProperties(values);
        
        photonView.RPC("OnSwitchLevel", PhotonTargets.All);
        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    private void OnSwitchLevel() {
        roomHandler.OnNewLevelLoading();
        
        // Each client runs the scene swap itself, because the RPC goes to all.
        StartCoroutine(LevelSwitching());
    }

    private IEnumerator LevelSwitching() {
        var newLevel = room.Get<string>(RoomProps.Level);
        // A client already on the new level stops here, without calling OnLevelSwitched.
        if (currentLevel == newLevel) {
            yield break;
        }

        // Photon messages are held while scenes change and resumed once the new level is loaded.
        PhotonNetwork.isMessageQueueRunning = false;

        // Only the old level scene is unloaded; the new one loads additively, keeping the other
        // loaded scenes.
        yield return SceneManager.UnloadSceneAsync(currentLevel);
        yield return SceneManager.LoadSceneAsync(newLevel, LoadSceneMode.Additive);

        PhotonNetwork.isMessageQueueRunning = true;
        currentLevel = newLevel;

        // prop registry must be setup
        propsSynchronizer.SetPropsToSync(SceneObject<Level>.Current.Props);

        roomHandler.OnLevelSwitched();
    }

    private bool HasLevelsToSwitch() {
        // One level means there is nothing to switch to.
        return roomSettings.levels.Length > 1;
    }

    private string GetNextLevel() {
        var levels = roomSettings.levels;
        // FindIndex gives -1 when currentLevel isn't listed, so the next index is 0. With levels
        // A, B, C and current C, index 2 becomes 3 and wraps to A.
        var current = Array.FindIndex(levels, l => l == currentLevel);
        var nextFound = current+1;
        if (nextFound >= levels.Length) {
            // return back to first level
            nextFound = 0;
        }
        return levels[nextFound];
    }

    private bool CheckIfNeedTeamsBalance() {
        var hunters = TeamUtility.CountPlayersIn(Team.Hunters);
        var props = TeamUtility.CountPlayersIn(Team.Props);
        // Example: 5 against 3 needs balancing; 4 against 3 does not.
        return Mathf.Abs(hunters - props) >= 2;
    }

    private void AutoTeamBalance() {
        var hunters = TeamUtility.CountPlayersIn(Team.Hunters);
        var props = TeamUtility.CountPlayersIn(Team.Props);

        if (Log.level >= LogLevel.Debug) {
            Debug.LogFormat("Master: auto team balance; hunters='{0}'; props='{1}'", hunters, props);
        }

        // Moves one random player per pass from the team that is two or more larger, then
        // recounts. Example: 6 hunters and 2 props become 5 and 3, then 4 and 4.
        while (Mathf.Abs(hunters - props) >= 2) {
            if (hunters > props + 1) {
                var hunter = TeamUtility.GetRandomPlayerIn(Team.Hunters);
                hunter.Set(PlayerProps.Team, Team.Props);
            }
            else if (props > hunters + 1) {
                var prop = TeamUtility.GetRandomPlayerIn(Team.Props);
                prop.Set(PlayerProps.Team, Team.Hunters);
            }
            
            hunters = TeamUtility.CountPlayersIn(Team.Hunters);
            props = TeamUtility.CountPlayersIn(Team.Props);
        }

        photonView.RPC("OnAutoTeamBalance", PhotonTargets.All);
    }

    [PunRPC]
    private void OnAutoTeamBalance() {
        roomHandler.OnAutoTeamBalance();
    }

    private void SwapPlayersTeam() {
        if (Log.level >= LogLevel.Debug) {
            Debug.Log("Master: swap players team");
        }

        foreach (var player in PhotonNetwork.playerList) {
            var team = player.Get(PlayerProps.Team, Team.Spectators);
            if (team != Team.Spectators) {
                // Hunters become Props and Props become Hunters; spectators keep their team.
                var newTeam = team == Team.Hunters ? Team.Props : Team.Hunters;
                player.Set(PlayerProps.Team, newTeam);
            }
        }
    }

    private Winner WhoWon() {
        // Uses the PA count recorded at round begin, so a round that started with one player has
        // no winner. Any living prop means Props win; Hunters win only when no prop is alive and a
        // hunter is.
        var players = room.Get("PA", 0);
        if (players <= 1) {
            return Winner.Nobody;
        }

        var propsAlive = TeamUtility.CountAlivePlayersIn(Team.Props);
        if (propsAlive > 0) {
            return Winner.Props;
        }
        else {
            var huntersAlive = TeamUtility.CountAlivePlayersIn(Team.Hunters);
            if (huntersAlive > 0) {
                return Winner.Hunters;
            }
        }

        return Winner.Nobody;
    }

    private MvpInfo SelectMatchMvp() {
        // OrderByDescending is stable, so on equal SM scores the player earliest in playerList
        // wins.
        var players = PhotonNetwork.playerList.OrderByDescending(p => p.Get("SM", 0));
        var player = players.First();
        return new MvpInfo {
            playerId = player.UserId,
            nickname = player.NickName,
            skin = player.Get<string>("SK"),
            pose = player.Get<string>("PS"),
            weapon = player.Get<string>("WN")
        };
    }
}
