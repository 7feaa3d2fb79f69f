/*
 * Drives the game from the lobby and checks that the lobby UI matches the player's profile, the
 * lobby's room list, the local preferences and the back end. Each test starts the game with
 * StartInLobby or StartInRoom, then acts through Do commands or service calls. It reads the
 * results back from named UI objects, PlayerPrefs, analytics events or a PlayFab read.
 */
using System.Linq;
using GameAnalyticsSDK;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests : TestWorld {
    // Job 2.
    [Fact]
    public void Lobby_is_connected_and_its_balances_follow_the_profile() {
        StartInLobby();
        Assert.Equal(GameStage.Lobby, Game.My.Stage);
        Assert.True(PhotonNetwork.connected);
        var profile = Game.My.Service.Profile;
        // Each balance is compared as the plain text of its integer, so the labels must show
        // unformatted numbers.
        Assert.Equal(profile.Coins.ToString(), Text("Lobby/Coins"));
        Assert.Equal(profile.RespawnCharge.ToString(), Text("Charges/Respawn"));
        var ability = profile.AbilityCharge;
        Assert.Equal(ability.ToString(), Text("Charges/Ability"));
        // Spending a charge through the service must update the label in place with no page
        // reload: a profile with 5 charges must then read 4.
        Game.My.Service.ConsumeAbilityCharge(Ability.Grenade);
        Assert.Equal((ability - 1).ToString(), Text("Charges/Ability"));
    }

    // The page refreshes every 2 s: only rooms of the settings' size on a known level are listed; all count in the total.
    [Fact]
    public void Rooms_page_lists_the_valid_lobby_rooms_and_the_players_total() {
        var settings = new RoomSettings();
        // Room a has 3 players and the settings' size, so it is listed; room b has 4 players but
        // two seats fewer, so it is left off the list yet still counted.
        PhotonHost.AddLobbyRoom("a", 3, settings.maxPlayers, new ExitGames.Client.Photon.Hashtable { { "NB", 101 }, { RoomProps.Level, settings.levels[0] } });
        PhotonHost.AddLobbyRoom("b", 4, settings.maxPlayers - 2, new ExitGames.Client.Photon.Hashtable { { "NB", 102 }, { RoomProps.Level, settings.levels[0] } });
        StartInLobby();
        // Running 2.1 s lets the first 2 s refresh happen before anything is read.
        Host.RunSeconds(2.1f);
        // The 3 players of room a plus the 4 of the unlisted room b give 7.
        Assert.Equal("7", Text("Rooms/PlayersTotal"));
        var listed = Obj("Rooms/List").GetComponentsInChildren<Text>().Select(t => t.text);
        // Only room a's row appears, built from its value 101, its 3 players and the settings'
        // maximum.
        Assert.Equal(new[] { Locale.GetString("lobby_room", "number", "101", "players", "3", "max", settings.maxPlayers.ToString()) }, listed);
    }

    // Job 6.
    [Fact]
    public void Settings_load_and_save_the_local_prefs_and_switch_the_language_in_the_lobby() {
        StartInLobby();
        // The default prefs object is kept so the checks compare the window against the same
        // object it writes back to.
        var prefs = LocalPrefs.Default;
        Do("click Settings");
        Assert.Equal(prefs.Volume, Find<Slider>("Volume").value);
        var autoAim = Find<Toggle>("AutoAim");
        Assert.Equal(prefs.AutoAim, autoAim.isOn);
        // The volume reaches AudioListener at once, before the window closes.
        Do("slide Volume 0.25");
        Assert.Equal(0.25f, AudioListener.volume);
        Do("click AutoAim");
        Do("click Community");
        Assert.Contains(Logs, m => m.Contains("OpenURL: https://example.com/community"));
        Do("click SettingsWindow/Close");
        // The prefs are checked only after the close, so saving is expected on close; the stored
        // int is 1 for on and 0 for off.
        Assert.Equal(autoAim.isOn, prefs.AutoAim);
        Assert.Equal(autoAim.isOn ? 1 : 0, PlayerPrefs.GetInt("AutoAim"));
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("Volume"));

        // The current LobbyStarter is kept to detect the reload that a language change causes.
        var lobby = Find<LobbyStarter>();
        Do("click Settings");
        Do("click Russian");
        Assert.Equal(SystemLanguage.Russian, Locale.Language);
        // The language is stored as the SystemLanguage enum's int value.
        Assert.Equal((int)SystemLanguage.Russian, PlayerPrefs.GetInt("SelectedLanguage"));
        Host.RunFrames(1);
        Assert.NotSame(lobby, Find<LobbyStarter>()); // the lobby was reloaded in the new language
    }

    // In the room's settings the language is locked; a changed auto-aim and auto-shoot reach the playing hunter on close.
    [Fact]
    public void Room_settings_lock_the_language_and_reach_the_playing_hunter() {
        StartInRoom();
        var control = Find<HunterControl>();
        // The hunter's control is first set to the saved prefs, so after each toggle is clicked
        // once both must read the opposite.
        var (aim, shoot) = (LocalPrefs.Default.AutoAim, LocalPrefs.Default.AutoShoot);
        (control.AutoAim, control.AutoShoot) = (aim, shoot);
        Do("click Settings");
        // The language button is present in the room but can't be pressed.
        Assert.False(Find<Toggle>("Russian").interactable);
        Do("click AutoAim");
        Do("click AutoShoot");
        Do("click SettingsWindow/Close");
        Assert.Equal((!aim, !shoot), (control.AutoAim, control.AutoShoot));
    }

    /// <summary>
    /// Setting the nickname trims spaces and raises NicknameChanged once; rate-app phases go to
    /// GameAnalytics as design events and, with the nickname, into the player's read-only PlayFab
    /// data.
    /// </summary>
    [Fact]
    public void Nickname_and_rate_app_phase_reach_the_back_end() {
        StartInLobby();
        var service = Game.My.Service;
        var changed = 0;
        service.NicknameChanged += () => changed++;
        // The padded name must be stored trimmed and raise the event exactly once.
        service.SetNickname("  Bob ");
        Assert.Equal(("Bob", 1), (service.Profile.Nickname, changed));
        service.SetRateAppPhase(RateAppPhase.MvpScreen);
        service.SetRateAppPhase(RateAppPhase.Rated);
        // The earlier phase is found among the analytics events, while the back end must hold the
        // later one.
        Assert.Contains("design Player:RateApp:MvpScreen", GameAnalytics.Events);
        GetUserDataResult data = null;
        PlayFabClientAPI.GetUserReadOnlyData(new GetUserDataRequest(), r => data = r, null);
        // The PlayFab callback arrives on the next frame, so data stays null until then.
        Host.RunFrames(1);
        Assert.Equal(("Bob", "Rated"), (data.Data["nickname"].Value, data.Data["rateAppPhase"].Value));
    }
}
