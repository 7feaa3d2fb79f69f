/*
 * Tests what ends a session: a lost connection, a detected speed hack, a stale room, an idle
 * player and a room lost during a pause, each ending in a popup with a disconnect or a return to
 * the lobby. It also tests how logged errors are limited on their way to analytics and what
 * strings AnalyticsService records. The session tests enter the lobby or a room and set off the
 * condition through PhotonHost, a direct call or simulated time. The analytics tests put an
 * AnalyticsService on a bare GameObject and compare the strings in GameAnalytics.Events.
 */
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

public class WatcherTests : TestWorld {
    // Job 13: a lost connection in the lobby disconnects and tells why.
    [Theory]
    [InlineData(DisconnectCause.ClientTimeout, "error_failed_connect")]
    [InlineData(DisconnectCause.MaxCcuReached, "error_too_many_players")]
    public void Connection_failure_shows_its_popup(DisconnectCause cause, string messageId) {
        StartInLobby(debugServices: true);
        PhotonHost.BreakConnection(cause);
        AssertPopup(messageId);
        Assert.False(PhotonNetwork.connected);
    }

    [Fact]
    public void Cheating_disconnects_and_shows_its_popup() {
        StartInLobby(debugServices: true);
        Find<CheatWatcher>().OnSpeedHackDetected();
        AssertPopup("error_cheating");
        Assert.False(PhotonNetwork.connected);
    }

    [Fact]
    public void Stale_room_is_reported_inactive() {
        StartInLobby(debugServices: true);
        // The room's properties say a round is running, with a round-run time of -1000, so the
        // room looks long stale as soon as it is joined.
        JoinRoom(props: new Hashtable { { RoomProps.RoomState, RoomState.RoundRun }, { RoomProps.RoundRunTime, -1000f } });
        new GameObject("Checker").AddComponent<RoomInactiveChecker>();
        // No popup after 9 seconds and one by 11 seconds, which places the checker's report
        // between the two.
        Host.RunSeconds(9);
        Assert.Null(Find<ErrorPopup>());
        Host.RunSeconds(2);
        AssertPopup("error_inactive_room");
        Assert.False(PhotonNetwork.inRoom);
    }

    /// <summary>
    /// Takes the message from each event shaped "error Error Error: &lt;message&gt;" and a newline;
    /// other events give an empty match and are dropped.
    /// </summary>
    static string[] SentErrors() => GameAnalytics.Events.Select(e => Regex.Match(e, "^error Error Error: (.*)\n").Groups[1].Value)
        .Where(m => m != "").ToArray();

    [Fact]
    public void Errors_reach_analytics_once_a_minute_at_most_never_the_same_twice_and_never_Game_full() {
        Start("Lobby", debugServices: true);
        // Trace: at 61 s "first" is sent and "second" dropped within the minute; at 122 s the Game
        // full error is skipped without using up the minute and "third" is sent; at 183 s the
        // repeated "third" is dropped and "fourth" is sent.
        Host.RunSeconds(61);
        Debug.LogError("first");
        Debug.LogError("second"); // within the minute
        Host.RunSeconds(61);
        Debug.LogError("JoinOrCreateRoom failed: Game full");
        Debug.LogError("third");
        Host.RunSeconds(61);
        Debug.LogError("third"); // same as the last sent
        Debug.LogError("fourth");
        Assert.Equal(new[] { "first", "third", "fourth" }, SentErrors());
    }

    // Release build, in a room: no mouse for the AFK time (3 min) disconnects and goes back to the lobby with a popup.
    [Fact]
    public void Idle_player_in_a_release_build_is_sent_to_the_lobby() {
        Host.IsDebugBuild = false;
        StartInLobby(debugServices: true);
        // The stage is set to Room without entering one, so the idle check runs as if in a room.
        Game.My.Stage = GameStage.Room;
        var lobby = Find<LobbyStarter>();
        // Moving the mouse at 170 s resets idle time: at 340 s the player has been idle 170 s,
        // under the 180 s limit, so the lobby stays; 15 s more makes 185 s and a new LobbyStarter
        // replaces it.
        Host.RunSeconds(170);
        Host.SetAxis("Mouse X", 1);
        Host.RunFrames(1);
        Host.SetAxis("Mouse X", 0);
        Host.RunSeconds(170);
        Assert.Same(lobby, Find<LobbyStarter>());
        Host.RunSeconds(15);
        Assert.NotSame(lobby, Find<LobbyStarter>());
        AssertPopup("error_afk_player");
    }

    // A room dropped while the game was paused (debug services): the player goes back to the lobby with the AFK popup.
    [Fact]
    public void Room_left_during_a_pause_sends_the_player_to_the_lobby() {
        StartInRoom();
        // The extra frame lets the spawned hunter start before the pause and the disconnect.
        Host.RunFrames(1); // the spawned hunter starts
        Host.Pause(true);
        PhotonNetwork.Disconnect();
        AssertPopup("error_afk_player");
        Assert.True(RunUntil(() => Find<LobbyStarter>() != null), "no lobby");
    }

    // Job 14.
    [Fact]
    public void Every_analytics_event_reaches_the_analytics_stand_in() {
        // Each analytics call is made once, with no simulated time passing, which is why every
        // duration and session length reads 0.
        var a = new GameObject("A").AddComponent<AnalyticsService>();
        a.SetUserId("u1");
        a.OnJoinToLobby();
        a.OnBuyCoinsPackViaGooglePlay("USD", 199, "100coins", "r", "s");
        a.OnBuyCoinsPack("100coins", 100);
        a.OnBuyChargesPack("300charges", 100, 200);
        a.OnVideoAdReward(1, 2);
        a.OnRateApp("MvpScreen");
        a.OnLeaveLobby();
        a.OnJoinToRoom();
        a.OnRoundBegin(AnalyticsTeam.Hunters);
        a.OnPlayerSpawned();
        a.OnUsedRespawn(2);
        a.OnUsedAbility(1, AnalyticsAbility.Grenade);
        a.OnPlayerDied();
        a.OnRoundEnd(AnalyticsWinner.Hunters);
        a.OnMatchEnd();
        a.OnLeaveRoom();
        a.OnLogInfo("i");
        a.OnLogWarning("w");
        a.OnLogError("e");
        Assert.Equal("u1", GameAnalytics.CustomId);
        // Joining the lobby or a room records no event of its own, a charges pack gives one
        // respawn and one ability event, and leaving the room gives the room session, rounds per
        // room and the leave cause.
        Assert.Equal(new[] {
            "business USD 199 CoinsPacks 100coins ShopLobby signed", "resource Source Coins 100 ShopLobby 100coins",
            "resource Source Respawn 100 ShopLobby 300charges", "resource Source Ability 200 ShopLobby 300charges",
            "resource Source Respawn 1 Reward VideoAd", "resource Source Ability 2 Reward VideoAd", "design Player:RateApp:MvpScreen",
            "design Player:LobbySession 0", "design Player:RoundDuration 0", "design Player:HuntersWin", "design Player:RespawnsPerRound 1",
            "design Player:AbilitiesPerRound:Grenade 1", "design Player:DeathsPerRound 1", "design Player:RoomSession 0",
            "design Player:RoundsPerRoom 1", "design Player:LeaveRoom:DuringMvp", "error Info i", "error Warning w", "error Error e"
        }, GameAnalytics.Events);
    }

    // The cause sent on leaving a room, after these steps of the session.
    [Theory]
    [InlineData("", "BeforePlay")]
    [InlineData("begin spawn die", "AfterDeath")]
    [InlineData("begin spawn respawn:0 die", "AfterDeath:OutOfRespawn")]
    [InlineData("begin spawn respawn:2 die", "AfterDeath")]
    [InlineData("begin spawn die end", "AfterDeath")]
    [InlineData("begin spawn", null)]
    [InlineData("begin spawn end match", "DuringMvp")]
    public void Leaving_a_room_sends_its_cause(string steps, string cause) {
        var a = new GameObject("A").AddComponent<AnalyticsService>();
        a.OnJoinToRoom();
        // Each word runs one call; "respawn:N" calls OnUsedRespawn with N respawns left.
        foreach (var step in steps.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)) {
            if (step == "begin") a.OnRoundBegin(AnalyticsTeam.Props);
            else if (step == "spawn") a.OnPlayerSpawned();
            else if (step == "die") a.OnPlayerDied();
            else if (step == "end") a.OnRoundEnd(AnalyticsWinner.Props);
            else if (step == "match") a.OnMatchEnd();
            else a.OnUsedRespawn(int.Parse(step.Split(':')[1]));
        }
        // Cleared so that only the events from leaving the room remain.
        GameAnalytics.Events.Clear();
        a.OnLeaveRoom();
        var sent = GameAnalytics.Events.Where(e => e.StartsWith("design Player:LeaveRoom:")).ToArray();
        // A null cause means no LeaveRoom event: a player who spawned and is still alive sends
        // none, while respawn:0 before dying adds OutOfRespawn and respawn:2 does not.
        Assert.Equal(cause == null ? new string[0] : new[] { "design Player:LeaveRoom:" + cause }, sent);
    }
}
