using System;
using UnityEngine;

// The "DebugScreens" scene: the room and lobby screens with their debug tools attached, one button per tool method
// (named after it), and the debug logger's panel shown; offline, as the tools preview screens without a game.
public static class DebugScreens {
    public static void Create() {
        PhotonNetwork.offlineMode = true;
        var logger = Build.Add<DebugLogger>("DebugLogger");
        logger.logText = Build.Text("Log", Build.Obj("Panel", logger.transform).transform);
        var t = Build.Obj("DebugScreens").transform;

        var board = RoomScene.Board(t).gameObject.AddComponent<DebugScoreboard>();
        Buttons(board.transform, board.OnAddPlayerToProps, board.OnAddPlayerToHunters, board.OnRandomPlayerLeftGame,
            board.OnRandomPlayerChangeScore, board.OnRandomPlayerMarkAsDead, board.OnRoundStarted);

        var feed = RoomScene.Feed(t).gameObject.AddComponent<DebugGameFeed>();
        (feed.team, feed.player1, feed.player2, feed.assistant, feed.highlight) = (Team.Hunters, "Alice", "Bob", "Carol", true);
        Buttons(feed.transform, feed.OnPlayerJoinToGame, feed.OnPlayerLeftGame, feed.OnPlayerDied, feed.OnPlayerRespawned,
            feed.OnPropKilled, feed.OnPropKilledWithAssistant);

        // The MVP screen's own like and rate buttons need a room: their client is never started here.
        var mvp = RoomScene.Mvp(t, Build.Add<RoomClient>("RoomClient", t, false)).gameObject.AddComponent<DebugMvp>();
        (mvp.mvpId, mvp.mvpNickname) = ("1", "Alice");
        mvp.gameObject.SetActive(true);
        Buttons(mvp.transform, mvp.OnLike);

        Build.Add<ThirdPersonHUD>("ThirdPersonHUD", t).Set("playerBarPrefab", Prefabs.PlayerBar).Set("obstacleLayer", Layers.Mask(Layers.Default))
            .gameObject.AddComponent<DebugThirdPersonHUD>().spectatorTeam = Team.Props;

        var rooms = LobbyScene.PlaysPage(t).gameObject.AddComponent<DebugPlaysLobbyPage>();
        Buttons(rooms.transform, rooms.OnGenerateRooms);
    }

    static void Buttons(Transform parent, params Action[] methods) {
        foreach (var method in methods) Build.Button(method.Method.Name, parent, method);
    }
}
