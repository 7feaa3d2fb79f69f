/*
 * Checks smaller game components one by one: UI sounds, the clock-driven and round-blocking doors,
 * the debug services and screens, windows hiding the game screen, the MVP model's turn and the
 * hunter's hand IK. Most tests build the objects they need with Build, advance time with
 * Host.RunSeconds or Host.RunFrames and then read component state. The rest start a host scene and
 * act through Do commands on named objects.
 */
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Xunit;

public class PartsTests : TestWorld {
    // Job 15, with the host's clips: click and check 0.2 s, popup 0.5 s.
    [Fact]
    public void Ui_sounds_play_on_click_check_and_popup_but_not_for_a_locked_toggle() {
        StartInLobby(debugServices: true);
        var audio = UIAudio.Instance.GetComponent<AudioSource>();
        Build.Button("SoundButton", null);
        var toggle = Build.Toggle("SoundToggle", null);
        // The toggle is tagged Check and the popup Popup; the button gets no UISoundEffect here.
        toggle.gameObject.AddComponent<UISoundEffect>().Set("audioTag", UISoundEffect.AudioTag.Check);
        // Built inactive so its sound can be triggered later by activating it.
        var popup = Build.Obj("Popup", active: false);
        popup.AddComponent<UISoundEffect>().Set("audioTag", UISoundEffect.AudioTag.Popup);
        // One frame lets the new components start before the first click.
        Host.RunFrames(1);
        foreach (var name in new[] { "SoundButton", "SoundToggle" }) {
            Do("click " + name);
            Assert.True(audio.isPlaying, name);
            // 0.25 s is past the 0.2 s click and check clips, so the source must have stopped.
            Host.RunSeconds(0.25f);
            Assert.False(audio.isPlaying, name);
        }
        // A non-interactable toggle whose value changes from code must stay silent.
        toggle.interactable = false;
        toggle.isOn = !toggle.isOn;
        Assert.False(audio.isPlaying);
        popup.SetActive(true);
        // 0.4 s is inside the 0.5 s popup clip, so the sound must have started on activation.
        Host.RunSeconds(0.4f);
        Assert.True(audio.isPlaying);
    }

    // Job 16: the auto door (period 2) closes on even seconds and opens every fourth.
    [Fact]
    public void Auto_door_opens_and_closes_by_the_clock() {
        var animator = Build.Obj("Door").AddComponent<Animator>();
        animator.gameObject.AddComponent<AutoDoor>();
        // Each time sits just off a whole second: closed at 3.9, open at 4.1, closed at 6.1, open
        // at 8.1.
        foreach (var (seconds, opened) in new[] { (3.9f, false), (4.1f, true), (6.1f, false), (8.1f, true) }) {
            // Only the time still left to the target is run, since Time.time keeps growing across
            // the loop.
            Host.RunSeconds(seconds - Time.time);
            Assert.Equal(opened, animator.GetBool("opened"));
        }
    }

    [Theory]
    [InlineData(Team.Hunters, RoomState.RoundBegin, true)]
    [InlineData(Team.Hunters, RoomState.RoundRun, false)]
    [InlineData(Team.Props, RoomState.RoundRun, true)]
    public void Block_door_holds_hunters_back_while_the_round_begins(Team team, RoomState state, bool blocked) {
        // The room state comes from the joined room's properties; the team is set on the local
        // player after joining.
        JoinRoom(props: new Hashtable { { RoomProps.RoomState, state } });
        PhotonNetwork.player.Set(PlayerProps.Team, team);
        var block = Build.Obj("Block");
        // The block object is what the door turns on or off.
        Build.Add<BlockDoor>("Door").Set("block", block);
        // Two frames let the door read the room state and team before the block is checked.
        Host.RunFrames(2);
        Assert.Equal(blocked, block.activeSelf);
    }

    // Job 17.
    [Fact]
    public void Debug_services_sign_in_the_debug_player_and_make_up_rooms_offline() {
        StartInLobby(debugServices: true);
        var profile = Game.My.Service.Profile;
        var debug = Game.My.DebugSettings.player;
        // The profile must come from the debug settings' player: coins, ability charges and the
        // skin asset's name.
        Assert.Equal((debug.coins, debug.abilityCharge, debug.skin.name), (profile.Coins, profile.AbilityCharge, profile.Skin));
        var logger = Find<DebugLogger>();
        Debug.Log("to the debug logger");
        // The logger appends each message followed by a newline.
        Assert.EndsWith("to the debug logger\n", logger.logText.text);

        // Offline mode is set before the debug multiplayer service is added, which then reports
        // being in a room with 50 players and listing 10 lobby rooms.
        PhotonNetwork.offlineMode = true;
        var multiplayer = Build.Add<DebugMultiplayerService>("Offline");
        Assert.True(multiplayer.InsideRoom);
        Assert.Equal(50, multiplayer.PlayersInRoom.Length);
        Assert.Equal(10, multiplayer.LobbyRooms.Length);
    }

    // The host's debug screens (offline): the tools fill the rooms page, scoreboard, feed and MVP screen.
    [Fact]
    public void Debug_screens_fill_rooms_page_scoreboard_feed_and_mvp() {
        Start("DebugScreens", debugServices: true);
        Host.RunSeconds(1.1f);
        Assert.NotEmpty(Obj("Rooms/List").GetComponentsInChildren<UnityEngine.UI.Text>());
        Assert.Equal(("Alice", "59"), (Text("MvpScreen/Nickname"), Text("MvpScreen/Countdown")));
        Do("click OnLike");
        Assert.Equal("1", Text("MvpScreen/Likes"));
        // Counted again on each call, since adding a player must add a row.
        int PropRows() => Obj("Scoreboard/Props").GetComponentsInChildren<ScoreboardRow>().Length;
        var rows = PropRows();
        Do("click OnAddPlayerToProps");
        Assert.Equal(rows + 1, PropRows());
        Do("click OnPropKilledWithAssistant");
        // The feed must hold a line joining two names with " + " and, as a separate text, the
        // third name.
        var feed = Obj("GameFeed").GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).ToArray();
        Assert.Contains("Alice + Carol", feed);
        Assert.Contains("Bob", feed);
    }

    // Job 18, in the host's room: a window hides the game screen while open (EventTriggerOnEnable and EventTriggerOnDisable
    // calling GameScreen), also on the way through the coins shop when coins run short; the MVP model turns on a drag.
    [Fact]
    public void Small_parts_hide_the_game_screen_under_windows_and_turn_the_mvp_model_on_a_drag() {
        // Each round phase lasts 1 s with one round per match so the match end comes soon, and the
        // player has no coins so a purchase in the charges shop leads to the coins shop.
        StartInRoom(s => {
            (s.beginRoundTime, s.roundTime, s.endRoundTime, s.roundsInMatch) = (1, 1, 1, 1);
            Game.My.DebugSettings.player.coins = 0;
        });
        var screen = Find<GameScreen>().GetComponent<CanvasGroup>();
        Do("click ChargesShop");
        // While a window is open the game screen's CanvasGroup is fully hidden: alpha 0, not
        // interactable, not blocking raycasts.
        Assert.Equal((0f, false, false), (screen.alpha, screen.interactable, screen.blocksRaycasts));
        Do("click Pack1/Buy");
        Do("click CoinsShopWindow/Close");
        // Closing the coins shop returns to the charges shop, and the screen stays hidden because
        // a window is still open.
        Assert.NotNull(Obj("ChargesShopWindow")); // back where it came from, the screen still hidden
        Assert.Equal(0f, screen.alpha);
        Do("click ChargesShopWindow/Close");
        // Only once the last window closes is the screen restored to alpha 1 and taking input.
        Assert.Equal((1f, true, true), (screen.alpha, screen.interactable, screen.blocksRaycasts));

        WaitFor(RoomState.MatchEnd);
        Host.RunFrames(1);
        var model = Obj("MvpRoom/Avatar").transform;
        var start = model.eulerAngles.y;
        Do("drag Avatar 2");
        // A drag of 2 must turn the model more than 1 degree negatively; DeltaAngle keeps the
        // difference within -180 to 180, so a wrap past 360 is harmless.
        Assert.True(Mathf.DeltaAngle(start, model.eulerAngles.y) < -1, "no turn");
        Host.RunSeconds(2);
        // Two seconds later the model must be back at its start angle within 1 degree.
        Assert.Equal(0f, Mathf.DeltaAngle(start, model.eulerAngles.y), 1);
    }

    // The host's skin: both hands on their targets at weight 1, let go while reloading.
    [Fact]
    public void Hunter_hands_follow_their_targets_except_while_reloading() {
        StartInRoom(s => s.beginRoundTime = 1);
        WaitFor(RoomState.RoundRun);
        var animator = Find<CharacterIK>().GetComponent<Animator>();
        Host.RunFrames(1);
        // At round run the left hand's IK is fully weighted and placed on the LeftHand target.
        Assert.Equal(1f, animator.GetIKPositionWeight(AvatarIKGoal.LeftHand));
        Assert.Equal(Obj("LeftHand").transform.position, animator.GetIKPosition(AvatarIKGoal.LeftHand));
        // The mouse is held 0.3 s to fire, then R is held two frames to start a reload.
        Host.SetMouseButton(0, true);
        Host.RunSeconds(0.3f);
        Host.SetMouseButton(0, false);
        Host.SetKey(KeyCode.R, true);
        Host.RunFrames(2);
        Host.SetKey(KeyCode.R, false);
        // During the reload the right hand's IK weight drops to 0.
        Assert.Equal(0f, animator.GetIKPositionWeight(AvatarIKGoal.RightHand));
        Host.RunSeconds(2.1f);
        // 2.1 s later the weight is back at 1, so the reload and release end within that time.
        Assert.Equal(1f, animator.GetIKPositionWeight(AvatarIKGoal.RightHand));
    }
}
