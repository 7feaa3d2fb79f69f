/*
 * Drives the room scene and its HUD pieces, checking what the title, timers, feed, scoreboard,
 * winner banner, MVP screen and spectator controls display. The two long tests start a room with
 * StartInRoom, advance simulated time through Host, bring players in with Do commands and read
 * text back by object path; they rely on the room passing through RoundRun, RoundEnd and MatchEnd
 * in that order. The shorter tests build bare GameHUD and Hunter objects by hand and call their
 * display and player-cycling methods directly, so they need no scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoomViewTests : TestWorld {
    /// <summary>
    /// Joins the text of every active Text under the object with " | " between them, so a Contains
    /// check can match across neighbouring Text components, as the feed check below does with the
    /// nickname followed by the join message.
    /// </summary>
    static string TextsUnder(string path) => string.Join(" | ", Obj(path).GetComponentsInChildren<Text>().Select(t => t.text));

    // Job 9: alone in the first round; Bob joins as a prop that is not alive, so the round ends at once (nobody wins)
    // and, with one round a match, the MVP follows.
    [Fact]
    public void Room_views_show_title_time_feed_scoreboard_winner_mvp_and_leave_to_the_lobby() {
        // All times are in seconds: one second before the round, thirty of running and one after
        // it, with a single round so the match ends after the first round.
        StartInRoom(s => (s.beginRoundTime, s.roundTime, s.endRoundTime, s.roundsInMatch) = (1, 30, 1, 1));
        var me = PhotonNetwork.player;
        // The expected title is the localized room_title with the room's NB property put in; 0
        // stands in only if that property is missing.
        Assert.Contains(Locale.GetString("room_title", "number", PhotonNetwork.room.Get("NB", 0).ToString()), TextsUnder("RoomTitle"));
        WaitFor(RoomState.RoundRun);
        Host.RunSeconds(5);
        // Five seconds into a 30-second round leaves 25; the shown time is rounded up, so any
        // fraction left over from frame stepping reads 00:26, and both readings are accepted.
        Assert.Contains(Text("GameHUD/RoundTime"), new[] { "00:25", "00:26" });
        Assert.Contains(me.NickName, TextsUnder("Scoreboard/Hunters"));
        Do("join Bob");
        Assert.Contains("Bob | " + Locale.GetString("feed_join_to_game"), TextsUnder("GameFeed"));
        Assert.Contains("Bob", TextsUnder("Scoreboard/Props"));
        WaitFor(RoomState.RoundEnd);
        Assert.NotNull(Obj("GameHUD/NobodyWin"));
        WaitFor(RoomState.MatchEnd);
        // One more frame lets the MVP screen fill in its texts before they are read.
        Host.RunFrames(1);
        // The expected nickname comes from parsing the room's MP string array into an MvpInfo.
        Assert.Equal(MvpInfo.Parse(PhotonNetwork.room.Get<string[]>("MP")).nickname, Text("MvpScreen/Nickname"));
        Do("click LikeButton");
        Assert.Equal("1", Text("MvpScreen/Likes"));
        Do("click LeaveButton");
        // RunUntil waits up to its default ten seconds for the lobby to replace the room.
        Assert.True(RunUntil(() => Find<LobbyStarter>() != null));
        Assert.False(PhotonNetwork.inRoom);
    }

    // Job 12: me, Bob, Carl, Dan, Eve join as hunter, prop, hunter, prop, hunter, then swap: the props are me, Carl, Eve.
    [Fact]
    public void Dead_prop_spectates_the_next_and_previous_living_prop_and_sees_their_bars() {
        StartInRoom(s => s.beginRoundTime = 1);
        JoinForTheNextRound("Bob", "Carl", "Dan", "Eve");
        // After JoinForTheNextRound the teams have swapped, which makes the local player a prop.
        Assert.Equal(Team.Props, TeamOf(PhotonNetwork.player));
        var mine = Find<Prop>();
        // Spawns a Prop owned by each remote player, Carl at x = 0 and Eve at x = 2, each with its
        // nickname in PropData; these two are the living props the spectator cycles through.
        var others = new[] { "Carl", "Eve" }.Select((name, i) => PhotonHost.InstantiateAs(Remote(name), "Prop", new Vector3(2 * i, 0, 0), Quaternion.identity,
            new PropData { nickname = name }.ToArray()).GetComponent<Prop>()).ToArray();
        Host.RunFrames(1);
        // The query is lazy, so each Contains below and the Count further on walk the HUD again at
        // that moment, inactive bars included.
        var bars = Obj("ThirdPersonHUD").GetComponentsInChildren<Player3rdBar>(true).Select(b => b.GetComponentInChildren<Text>(true).text);
        Assert.Contains("Carl", bars);
        Assert.Contains("Eve", bars);
        var hud = Find<ThirdPersonHUD>();
        hud.Hide();
        hud.Show();
        Assert.Equal(bars.Count(), hud.GetComponentsInChildren<Player3rdBar>(true).Length); // back to the pool, not beside new ones
        // Damage of 1000 with a bullet kills the local prop, which brings up the caught banner.
        mine.TakeDamage(1000, DamageType.Bullet);
        Assert.NotNull(Obj("SpectatorHUD/PropCaught"));
        Host.RunSeconds(4.1f);
        var spectator = Find<SpectatorMode>();
        // Which living prop the first Next picks is not fixed, so the test takes whichever it got
        // and checks that its camera switched to Spectated.
        Do("click NextButton");
        var first = spectator.SpectatedPlayer;
        Assert.Contains(first, others);
        Assert.Equal(PlayerCameraMode.Spectated, first.CameraMode);
        // A second Next moves to the other prop and sets the first one's camera back to Disabled.
        Do("click NextButton");
        Assert.Equal(others.Single(o => o != first), spectator.SpectatedPlayer);
        Assert.Equal(PlayerCameraMode.Disabled, first.CameraMode);
        Do("click PreviousButton");
        Assert.Same(first, spectator.SpectatedPlayer);
    }
    /// <summary>
    /// Set names the field to assign and returns the HUD, so one expression creates the GameHUD and
    /// wires its roundTime Text; both are handed back.
    /// </summary>
    static Text HudTime(out GameHUD hud) {
        var text = new GameObject("Time").AddComponent<Text>();
        hud = new GameObject("HUD").AddComponent<GameHUD>().Set("roundTime", text);
        return text;
    }

    // Rounded up to whole seconds, negative shows zero.
    [Theory]
    [InlineData(125.3f, "02:06")]
    [InlineData(-65f, "00:00")]
    public void Round_time_shows_minutes_and_seconds(float seconds, string expected) {
        // Worked case: 125.3 rounds up to 126 seconds, that is 2 minutes and 6 seconds, shown as
        // 02:06; -65 shows 00:00.
        var text = HudTime(out var hud);
        hud.DisplayRoundTime(seconds);
        Assert.Equal(expected, text.text);
    }

    /// <summary>
    /// The countdown before a round shows whole seconds only, rounded up: 0.2 reads 1 and -3 reads
    /// 0.
    /// </summary>
    [Theory]
    [InlineData(0.2f, "1")]
    [InlineData(-3f, "0")]
    public void Round_begin_time_shows_whole_seconds(float seconds, string expected) {
        var text = HudTime(out var hud);
        hud.DisplayRoundTimeBegin(seconds);
        Assert.Equal(expected, text.text);
    }

    /// <summary>
    /// The GameObject is inactive while the Hunter is added, so Unity holds back its Awake until
    /// cameraContainer is set and the object is activated; only then is the hunter registered in
    /// PlayersInGame.
    /// </summary>
    static Hunter NewHunter() {
        var go = new GameObject("Hunter");
        go.SetActive(false);
        var hunter = go.AddComponent<Hunter>().Set("cameraContainer", new GameObject("Camera"));
        go.SetActive(true);
        PlayersInGame.RegisterPlayer(hunter);
        return hunter;
    }

    [Fact]
    public void Next_and_previous_player_go_round_by_join_order() {
        // Registered in the order a, b, c: the next after the last wraps round to the first, and
        // the previous of the first wraps to the last.
        var (a, b, c) = (NewHunter(), NewHunter(), NewHunter());
        Assert.Same(b, PlayersInGame.FindNextPlayer(a));
        Assert.Same(a, PlayersInGame.FindNextPlayer(c));
        Assert.Same(c, PlayersInGame.FindPrevPlayer(a));
        Assert.Same(b, PlayersInGame.FindPrevPlayer(c));
        PlayersInGame.UnregisterPlayer(b);
        // After b is removed and d registered the order is a, c, d, with d at the end rather than
        // in b's old place.
        var d = NewHunter();
        Assert.Same(c, PlayersInGame.FindNextPlayer(a));
        Assert.Same(d, PlayersInGame.FindNextPlayer(c));
        Assert.Same(a, PlayersInGame.FindNextPlayer(d));
        Assert.Same(c, PlayersInGame.FindPrevPlayer(d));
    }
}
