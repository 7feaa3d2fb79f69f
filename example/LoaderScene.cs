using UnityEngine;

// The "Loader" scene: the Game object with its services and watchers, the global services and the Loader.
public static class LoaderScene {
    public static void Create(bool debugServices) {
        Services(debugServices);
        Build.Add<ServicesRoot>("ServicesRoot").Set("childPrefabs", new[] {
            Host.BuildPrefab(() => Build.Add<CheatWatcher>("CheatWatcher").gameObject),
            Host.BuildPrefab(() => {
                var logger = Build.Add<DebugLogger>("DebugLogger");
                logger.logText = Build.Text("Log", Build.Obj("Panel", logger.transform, false).transform);
                return logger.gameObject;
            })
        });
        Build.Add<Loader>("Loader");
    }

    // The Game object (kept over scene loads; the "Game" resource when a scene starts without it): the real services over
    // the stand-ins or the debug ones, and the watcher and UI audio that every scene uses, so that a popup made while
    // leaving a scene stays.
    public static GameObject Services(bool debugServices) {
        var settings = Build.Add<Game>("Game");
        settings.UiSettings.sounds = new UISounds {
            click = new[] { AudioClip.Create("click", 0.2f) }, check = new[] { AudioClip.Create("check", 0.2f) },
            popup = AudioClip.Create("popup", 0.5f), purchase = AudioClip.Create("purchase", 1f)
        };
        // The debug player's items, named as the back-end names a new player's.
        var player = settings.DebugSettings.player;
        player.avatar = Prefabs.Item<AvatarItem>("a_male", avatar => { });
        player.skin = Prefabs.Skins.GetByName("s_m_red");
        player.pose = Prefabs.Poses[0];
        player.weapon = Prefabs.Weapons.GetByName("w_rifle_2le_red");
        var game = settings.gameObject;
        if (debugServices) {
            game.AddComponent<DebugGameService>();
            game.AddComponent<DebugMultiplayerService>();
        }
        else {
            game.AddComponent<GameService>();
            game.AddComponent<MultiplayerService>();
        }
        game.AddComponent<AnalyticsService>();
        game.AddComponent<AdvertisementService>();
        Build.Add<GameWatcher>("GameWatcher", game.transform).Set("errorPopupPrefab", Host.BuildPrefab(ErrorPopup));
        Build.Add<UIAudio>("UIAudio", game.transform);
        return game;
    }

    static GameObject ErrorPopup() {
        var popup = Build.Add<ErrorPopup>("ErrorPopup");
        var t = popup.transform;
        popup.gameObject.AddComponent<UISoundEffect>().Set("audioTag", UISoundEffect.AudioTag.Popup);
        Build.Button("Help", t, popup.OnHelp);
        popup.Set("messageText", Build.Text("Message", t)).Set("restartButton", Build.Button("Restart", t)).Set("backButton", Build.Button("Back", t))
            .Set("messagesIds", new ErrorPopup.MessagesIds {
                loginFailed = "error_login_failed", failedConnect = "error_failed_connect", tooManyPlayers = "error_too_many_players",
                afkPlayer = "error_afk_player", cheating = "error_cheating", inactiveRoom = "error_inactive_room", purchaseFailed = "error_purchase_failed"
            });
        return popup.gameObject;
    }
}
