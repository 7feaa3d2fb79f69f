using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RoomRulesTests : TestWorld {
    // Job 7.
    [Fact]
    public void Debug_room_start_joins_the_test_room_sets_up_the_player_and_loads_the_level() {
        StartInRoom();
        var me = PhotonNetwork.player;
        var profile = Game.My.Service.Profile;
        Assert.Equal("Test Room", PhotonNetwork.room.Name);
        Assert.Equal((profile.Skin, profile.Pose, profile.Weapon), (me.Get<string>("SK"), me.Get<string>("PS"), me.Get<string>("WN")));
        Assert.Equal("Player_" + me.UserId.Substring(0, 8), me.NickName);
        Assert.Equal(Game.My.RoomSettings.levels[0], PhotonNetwork.room.Get<string>(RoomProps.Level));
        Assert.True(SceneManager.GetSceneByName(Game.My.RoomSettings.levels[0]).isLoaded);
        Assert.NotNull(Find<Level>());
        Assert.Null(Obj("LoadingCamera"));
        Assert.Equal(GameStage.Room, Game.My.Stage);
    }

    [Fact]
    public void Release_room_start_needs_the_connection() {
        Host.IsDebugBuild = false;
        Start("Room", debugServices: true);
        Host.RunSeconds(2);
        Assert.Contains("No connection to the server!", Errors);
        Assert.Null(Find<RoomClient>());
    }

    // Job 8: alone at the first round (nobody wins), Bob joins the smaller team, teams swap, the second round ends the
    // match (props alive at time out win), the MVP is the best match score, then the next level.
    [Fact]
    public void Rounds_end_swap_teams_end_the_match_with_an_mvp_and_switch_the_level() {
        StartInRoom(s => (s.beginRoundTime, s.roundTime, s.endRoundTime, s.endMatchTime, s.roundsInMatch) = (1, 4, 1, 2, 2));
        var me = PhotonNetwork.player;
        Assert.Equal(Team.Hunters, TeamOf(me));
        WaitFor(RoomState.RoundRun);
        Do("join Bob");
        var bob = Remote("Bob");
        Assert.Equal(Team.Props, TeamOf(bob));
        WaitFor(RoomState.RoundEnd);
        Assert.Equal(Winner.Nobody, PhotonNetwork.room.Get("RW", Winner.Hunters));
        WaitFor(RoomState.RoundBegin);
        Assert.Equal((Team.Props, Team.Hunters), (TeamOf(me), TeamOf(bob)));
        Assert.NotNull(Find<Prop>());
        WaitFor(RoomState.RoundEnd);
        Assert.Equal(Winner.Props, PhotonNetwork.room.Get("RW", Winner.Nobody));
        bob.Set("SM", 5);
        WaitFor(RoomState.MatchEnd);
        Assert.Equal(bob.UserId, PhotonNetwork.room.Get<string[]>("MP")[0]);
        Assert.Equal((0, false), (bob.Get("SM", -1), bob.Get(PlayerProps.IsAlive, true)));
        WaitFor(RoomState.LevelSwitch);
        WaitFor(RoomState.RoundBegin);
        var level = Game.My.RoomSettings.levels[1];
        Assert.Equal(level, PhotonNetwork.room.Get<string>(RoomProps.Level));
        Assert.True(SceneManager.GetSceneByName(level).isLoaded);
        Assert.False(SceneManager.GetSceneByName(Game.My.RoomSettings.levels[0]).isLoaded);
        Assert.Equal(3, PhotonNetwork.room.Get("RD", 0));
        WaitFor(RoomState.MatchEnd);
        WaitFor(RoomState.RoundBegin);
        Assert.Equal(Game.My.RoomSettings.levels[0], PhotonNetwork.room.Get<string>(RoomProps.Level)); // back to the first
    }

    // After the round Bob joined (me hunter, Bob prop), teams swap: the dead side loses at once.
    [Theory]
    [InlineData(true, Winner.Hunters)]
    [InlineData(false, Winner.Props)]
    public void Round_ends_when_a_team_has_nobody_alive(bool propDies, Winner winner) {
        StartInRoom(s => s.beginRoundTime = 1);
        JoinForTheNextRound("Bob");
        if (propDies) Find<Prop>().TakeDamage(1000, DamageType.Bullet);
        else Remote("Bob").Set(PlayerProps.IsAlive, false);
        Host.RunFrames(2);
        Assert.Equal(RoomState.RoundEnd, State);
        Assert.Equal(winner, PhotonNetwork.room.Get("RW", Winner.Nobody));
    }

    // Two players more on one side (me and Carl props, Bob and Dan hunters who leave) are balanced at the next round.
    [Fact]
    public void Teams_two_players_apart_are_balanced() {
        StartInRoom(s => s.beginRoundTime = 1);
        JoinForTheNextRound("Bob", "Carl", "Dan");
        Do("leave Bob");
        Do("leave Dan");
        WaitFor(RoomState.RoundEnd);
        WaitFor(RoomState.RoundBegin);
        Assert.Equal((1, 1), (TeamUtility.CountPlayersIn(Team.Hunters), TeamUtility.CountPlayersIn(Team.Props)));
        Assert.Contains("Room: auto team balance", Logs);
    }

    // A prop respawning when less than the overtime (30 s) is left gets the round extended to the overtime; the respawn
    // button shows 4 s after the death and is locked under 25 s left. Me, Bob, Carl: hunter, prop, hunter, then swapped,
    // so Carl keeps the props' round going when I die.
    [Theory]
    [InlineData(7f, true)]
    [InlineData(1f, false)]
    public void Prop_respawn_near_the_end_extends_the_round_to_the_overtime(float diesAfter, bool extended) {
        StartInRoom(s => (s.beginRoundTime, s.roundTime) = (1, 40));
        var settings = Game.My.RoomSettings;
        JoinForTheNextRound("Bob", "Carl");
        Assert.Equal(Team.Props, TeamOf(PhotonNetwork.player));
        Host.RunSeconds(diesAfter);
        Find<Prop>().TakeDamage(1000, DamageType.Bullet);
        var (runTime, charges) = (PhotonNetwork.room.Get(RoomProps.RoundRunTime, 0f), Game.My.Service.Profile.RespawnCharge);
        Host.RunSeconds(4.1f);
        Do("click RespawnButton");
        Host.RunFrames(1);
        var left = settings.roundTime - ((float)PhotonNetwork.time - PhotonNetwork.room.Get(RoomProps.RoundRunTime, 0f));
        if (extended) Assert.Equal(settings.overtime, left, 0.1f);
        else Assert.Equal(runTime, PhotonNetwork.room.Get(RoomProps.RoundRunTime, 0f));
        Assert.Equal(extended, Obj("GameHUD/Overtime") != null);
        Assert.Equal(charges - 1, Game.My.Service.Profile.RespawnCharge);
        Assert.True(Find<Prop>().Alive);
    }

    // maxPlayers 4: a team is full at 2.
    [Theory]
    [InlineData(Team.Hunters, 1, 1, Team.Hunters, false)]     // already there
    [InlineData(Team.Spectators, 0, 0, Team.Props, true)]     // nobody plays yet
    [InlineData(Team.Hunters, 1, 0, Team.Props, true)]        // alone in the game
    [InlineData(Team.Spectators, 2, 1, Team.Hunters, false)]  // team full
    [InlineData(Team.Hunters, 1, 1, Team.Props, false)]       // would empty own team
    [InlineData(Team.Spectators, 1, 0, Team.Hunters, false)]  // would leave props empty
    [InlineData(Team.Spectators, 1, 0, Team.Props, true)]
    [InlineData(Team.Hunters, 2, 1, Team.Props, true)]
    public void CanSwitchTeamTo_follows_the_team_rules(Team current, int hunters, int props, Team selected, bool expected) {
        var room = JoinRoom(4);
        var who = new PhotonPlayer(false, 1, "who");
        who.Set(PlayerProps.Team, current);
        var players = new[] { who }.Concat(Enumerable.Range(0, hunters - (current == Team.Hunters ? 1 : 0)).Select(_ => Player(Team.Hunters)))
            .Concat(Enumerable.Range(0, props - (current == Team.Props ? 1 : 0)).Select(_ => Player(Team.Props))).ToArray();
        Assert.Equal(expected, TeamUtility.CanSwitchTeamTo(selected, who, room, players));
    }

    static PhotonPlayer Player(Team team) {
        var p = new PhotonPlayer(false, 2, "other");
        p.Set(PlayerProps.Team, team);
        return p;
    }

    [Theory]
    [InlineData(0, "first", true)]
    [InlineData(-2, "first", false)]
    [InlineData(0, null, false)]
    [InlineData(0, "Unknown", false)]
    public void Lobby_room_is_valid_only_with_the_settings_size_and_a_known_level(int sizeOffset, string level, bool expected) {
        var settings = Game.My.RoomSettings;
        var props = new Hashtable();
        if (level != null) props[RoomProps.Level] = level == "first" ? settings.levels[0] : level;
        var room = new RoomInfo("r", props) { MaxPlayers = settings.maxPlayers + sizeOffset };
        Assert.Equal(expected, RoomUtility.IsRoomValid(room));
    }

    // A room is inactive once its state's time ran out more than 60 s ago.
    [Theory]
    [InlineData(RoomState.RoundBegin, RoomProps.RoundBeginTime)]
    [InlineData(RoomState.RoundRun, RoomProps.RoundRunTime)]
    [InlineData(RoomState.RoundEnd, RoomProps.RoundEndTime)]
    [InlineData(RoomState.MatchEnd, RoomProps.MatchEndTime)]
    [InlineData(RoomState.Idle, null)]
    public void Room_is_inactive_a_minute_after_its_state_should_have_ended(RoomState state, string timeKey) {
        var s = Game.My.RoomSettings;
        float length = state == RoomState.RoundBegin ? s.beginRoundTime : state == RoomState.RoundRun ? s.roundTime
            : state == RoomState.RoundEnd ? s.endRoundTime : s.endMatchTime;
        var now = (float)PhotonNetwork.time;
        var room = new RoomInfo("r", new Hashtable { { RoomProps.RoomState, state } });
        foreach (var (late, inactive) in new[] { (59f, false), (61f, timeKey != null) }) {
            if (timeKey != null) room.CustomProperties[timeKey] = now - length - late;
            Assert.Equal(inactive, RoomUtility.IsRoomInactive(room));
        }
    }
}
