using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoomViewTests : TestWorld {
    static Text HudTime(out GameHUD hud) {
        var text = new GameObject("Time").AddComponent<Text>();
        hud = new GameObject("HUD").AddComponent<GameHUD>().Set("roundTime", text);
        return text;
    }

    // Rounded up to whole seconds, negative shows zero.
    [Theory]
    [InlineData(125.3f, "02:06")]
    [InlineData(59.5f, "01:00")]
    [InlineData(0.2f, "00:01")]
    [InlineData(-65f, "00:00")]
    public void Round_time_shows_minutes_and_seconds(float seconds, string expected) {
        var text = HudTime(out var hud);
        hud.DisplayRoundTime(seconds);
        Assert.Equal(expected, text.text);
    }

    [Theory]
    [InlineData(0.2f, "1")]
    [InlineData(15f, "15")]
    [InlineData(-3f, "0")]
    public void Round_begin_time_shows_whole_seconds(float seconds, string expected) {
        var text = HudTime(out var hud);
        hud.DisplayRoundTimeBegin(seconds);
        Assert.Equal(expected, text.text);
    }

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
        var (a, b, c) = (NewHunter(), NewHunter(), NewHunter());
        Assert.Same(b, PlayersInGame.FindNextPlayer(a));
        Assert.Same(a, PlayersInGame.FindNextPlayer(c));
        Assert.Same(c, PlayersInGame.FindPrevPlayer(a));
        Assert.Same(b, PlayersInGame.FindPrevPlayer(c));
        PlayersInGame.UnregisterPlayer(b);
        var d = NewHunter();
        Assert.Same(c, PlayersInGame.FindNextPlayer(a));
        Assert.Same(d, PlayersInGame.FindNextPlayer(c));
        Assert.Same(a, PlayersInGame.FindNextPlayer(d));
        Assert.Same(c, PlayersInGame.FindPrevPlayer(d));
    }
}
