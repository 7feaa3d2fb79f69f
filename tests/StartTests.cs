/*
 * Covers the game's start: the Loader scene signing in, loading the game version and game data,
 * preparing the player and opening the lobby; the error popup and restart when the back end fails;
 * and each GameService start step failing on its own. The first two tests run the whole scene
 * through Start and RunUntil, while the theory calls the four steps in their start order through
 * Call, which waits for each callback's bool.
 */
using System;
using PlayFab;
using UnityEngine;
using Xunit;

public class StartTests : TestWorld {
    /// <summary>
    /// The lobby counts as open once a LobbyStarter exists.
    /// </summary>
    static bool InLobby() => Find<LobbyStarter>() != null;

    // Job 1, with the figures of the back-end's data file (stubs/PlayFab/PlayFabData.json).
    [Fact]
    public void Start_signs_in_loads_game_and_player_data_then_opens_the_lobby() {
        Start("Loader");
        Assert.True(RunUntil(InLobby));
        var service = Game.My.Service;
        Assert.True(service.IsReady);
        Assert.Equal("1.0", service.ActualGameVersion);
        Assert.Equal((1, 2), (service.VideoAdReward.respawnCharge, service.VideoAdReward.abilityCharge));
        var pack = service.GetCoinsPackAt(1);
        // 250 coins plus a bonus of 25 give the total of 275.
        Assert.Equal(("275coins", 250, 25, 275), (pack.name, pack.coins, pack.bonus, pack.total));
        Assert.Equal(500, service.GetChargesPackAt(2).coinsPrice);
        Assert.Equal(3, service.Profile.RespawnCharge);
        Assert.Equal(PlayFabStandIn.GetCoins(service.Profile.Id), service.Profile.Coins);
        Assert.Equal(100, service.Profile.Coins);
        Assert.True(service.Profile.IsNewPlayer);
    }

    // The back-end goes down part-way through the game data, at the charges catalog; once it is up, Restart loads it afresh.
    [Fact]
    public void Failed_sign_in_shows_the_popup_whose_button_restarts_the_loader() {
        Application.LogCallback down = null;
        // The handler unhooks itself on its first match, so the back end goes down once, just as
        // the charges catalog is requested; down starts as null so the lambda can refer to itself.
        Application.logMessageReceived += down = (message, stack, type) => {
            if (message != "Service: get charges catalog") return;
            Application.logMessageReceived -= down;
            Do("backend down");
        };
        Start("Loader");
        AssertPopup("error_login_failed");
        Assert.False(InLobby());
        Do("click Help");
        // Help is seen through the OpenURL line it logs, which Logs records.
        Assert.Contains(Logs, m => m.Contains("OpenURL: https://example.com/community"));
        Do("backend up");
        Do("click Restart");
        Assert.True(RunUntil(InLobby));
        // After Restart the data loads again from the back end.
        Assert.Equal("100coins", Game.My.Service.GetCoinsPackAt(0).name);
    }

    // The back-end failing at each step of the start: that step answers false with its scope in the error log.
    [Theory]
    [InlineData(0, "playfab_login")]
    [InlineData(1, "load_actual_game_version")]
    [InlineData(2, "get_game_data")]
    [InlineData(3, "prepare_player")]
    public void Back_end_failure_fails_the_step(int failingStep, string scope) {
        // A bare GameService beside an AnalyticsService, with no scene, so each step can be called
        // by hand.
        var go = new GameObject("Game");
        go.AddComponent<AnalyticsService>();
        var service = go.AddComponent<GameService>();
        // The four steps in start order; a later step runs only after the earlier ones have
        // answered true.
        var steps = new Action<Action<bool>>[] { service.Login, service.LoadActualGameVersion, service.LoadGameData, service.LoadPlayerData };
        for (int i = 0; i < steps.Length; i++) {
            // Only the step under test meets the failing back end. With failingStep 2, Login and
            // LoadActualGameVersion answer true, LoadGameData answers false, and the loop ends
            // before LoadPlayerData.
            PlayFabStandIn.FailEveryCall = i == failingStep;
            Assert.Equal(i != failingStep, Call(steps[i]));
            if (i == failingStep) break;
        }
        Assert.False(service.IsReady);
        Assert.Contains(Errors, e => e.Contains("'" + scope + "'"));
    }
}
