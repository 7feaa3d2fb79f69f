/*
 * Builds the "Room" scene in code rather than from an asset: each component's serialized fields
 * are filled by chained Set calls, and each Set returns the component so calls can continue.
 * Create lays out the room object with its networked components, then the UI tree, and finally the
 * lobby windows, which it reuses from LobbyScene. The helper methods each build one HUD or screen
 * under the UI root and return its component, so Create can store it in RoomClient.UI. Register
 * must run before the scene loads, because Create loads the Hunter and Prop prefabs by name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The "Room" scene: RoomStarter, RoomInactiveChecker and the room object it activates once the level is loaded
// (RoomClient with every UI part, RoomMaster, PlayersSpawner, PropsSynchronizer, SpectatorMode, both controllers, the
// charges shop and settings windows).
public static class RoomScene {
    // Everything this part owns: the prefabs, the levels and the "Room" scene.
    public static void Register() {
        Prefabs.Register();
        Levels.Register();
        Host.RegisterScene("Room", Create);
    }

    /// <summary>
    /// The room object is created inactive, so the Awake and Start methods of its components only
    /// run once RoomStarter activates it. That is also why RoomMaster can be added before
    /// RoomClient and still be ready when the client's Start asks it to join.
    /// </summary>
    public static void Create() {
        // The same loading camera goes to RoomStarter and to RoomClient, so both work on one
        // object.
        var loading = Build.Add<Camera>("LoadingCamera").gameObject;
        var room = Build.Obj("Room", null, false);
        var r = room.transform;
        // RoomStarter and RoomInactiveChecker sit at the scene root, outside the inactive room, so
        // they run while the room is still waiting.
        Build.Add<RoomStarter>("RoomStarter").Set("loadingCamera", loading).Set("activateAfterStarted", room);
        Build.Add<RoomInactiveChecker>("RoomInactiveChecker");

        room.AddComponent<PhotonView>();
        // The master starts first: the client asks it to join the game from its Start.
        room.AddComponent<RoomMaster>();
        room.AddComponent<PlayersSpawner>().Set("propPlayerLayer", Layers.Mask(Layers.PropPlayer));
        room.AddComponent<PropsSynchronizer>();
        // The client's fields are set further down, once the UI parts it points to exist.
        var client = room.AddComponent<RoomClient>();

        var spectator = Build.Add<SpectatorMode>("SpectatorMode", r);
        var cameraRoot = Build.Obj("DefaultCameraRoot", spectator.transform, false).transform;
        spectator.Set("defaultCamera", Prefabs.Cam("DefaultCamera", cameraRoot, cameraRoot));

        // GameScreen sits on the UI root itself, and this same object is handed to the shop and
        // settings windows, which hide it while they are open.
        var ui = Build.Add<CanvasGroup>("UI", r).transform;
        var gameScreen = ui.gameObject.AddComponent<GameScreen>();
        // The hunter HUD adds only an ammo meter to the shared parts; the prop HUD adds a
        // taunt-idle label and meters for silence and taunt.
        Build.Add<HunterPlayerController>("HunterPlayerController", r).Set("hunterHud", PlayerHud<HunterHUD>(ui, hud => Meter(hud, "Ammo", "ammo")));
        Build.Add<PropPlayerController>("PropPlayerController", r).Set("propHud", PlayerHud<PropHUD>(ui, hud => {
            hud.Set("tauntIdle", Build.Text("TauntIdle", hud.transform, "Taunt soon").gameObject)
                .Set("silenced", Meter(hud, "Silenced", "silenceCountdown")).Set("taunted", Meter(hud, "Taunted", "tauntCountdown"));
        }));

        var title = Build.Add<RoomTitlePanel>("RoomTitle", ui);
        title.Set("title", Build.Text("Title", title.transform)).Set("stringId", "room_title");
        // Resources.Load finds "Hunter" and "Prop" only because Prefabs.Register ran in Register
        // before this scene was created.
        client.Set("loadingCamera", loading).Set("hunterPrefab", Resources.Load<GameObject>("Hunter")).Set("propPrefab", Resources.Load<GameObject>("Prop"))
            .Set("ui", new RoomClient.UI {
                gameScreen = gameScreen,
                gameHud = GameHud(ui),
                spectatorHud = SpectatorHud(ui, client, spectator),
                thirdPersonHud = Build.Add<ThirdPersonHUD>("ThirdPersonHUD", ui).Set("playerBarPrefab", Prefabs.PlayerBar)
                    .Set("obstacleLayer", Layers.Mask(Layers.Default)),
                gameFeed = Feed(ui),
                scoreboard = Board(ui),
                mvp = Mvp(ui, client),
                roomTitle = title
            });
        Build.Button("LeaveButton", ui, client.OnLeaveGame);

        // The lobby's windows, over the game screen, which hides while one is open.
        var windows = Build.Obj("Windows", r).transform;
        // The coins shop is built first because the charges shop takes it as an argument.
        var chargesShop = LobbyScene.ChargesShop(windows, LobbyScene.CoinsShop(windows, gameScreen), gameScreen);
        var settings = LobbyScene.Settings(windows, gameScreen);
        // These buttons only activate the window objects; each window handles its own closing.
        Build.Button("ChargesShop", ui, () => chargesShop.SetActive(true));
        Build.Button("Settings", ui, () => settings.SetActive(true));
    }

    // An object with a count text and a fill bar, set on the fields "<field>Text" and "<field>Bar".
    static GameObject Meter(Component hud, string name, string field) {
        // The meter object is returned so callers can also store it, as the prop HUD does for
        // "silenced" and "taunted"; the Health meter's return value is not used.
        var meter = Build.Obj(name, hud.transform);
        hud.Set(field + "Text", Build.Text("Text", meter.transform)).Set(field + "Bar", Build.Image("Bar", meter.transform));
        return meter;
    }

    // What both player HUDs have (aim at the screen centre, health, charge, ability cooldown), then their own parts.
    static T PlayerHud<T>(Transform ui, Action<T> more) where T : MonoBehaviour {
        // The HUD is created inactive, like the room, and is left to be shown later.
        var hud = Build.Add<T>(typeof(T).Name, ui, false);
        var aim = Build.Obj("Aim", hud.transform).AddComponent<RectTransform>();
        // The aim point is fixed from the screen size at build time, so a 1920 by 1080 screen
        // gives (960, 540), and it does not follow later resizes.
        aim.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        var charge = Build.Obj("Charge", hud.transform);
        hud.Set("aim", aim).Set("charge", charge).Set("chargeText", Build.Text("Text", charge.transform))
            .Set("abilityCooldown", Meter(hud, "AbilityCooldown", "abilityCooldown"));
        Meter(hud, "Health", "health");
        // The kind-specific fields are set after the shared ones, so one HUD type's extra parts
        // never touch the other type's HUD.
        more(hud);
        return hud;
    }

    static GameHUD GameHud(Transform ui) {
        var hud = Build.Add<GameHUD>("GameHUD", ui);
        var t = hud.transform;
        // The overtime label starts with empty text and gets an OvertimeText on the same object,
        // which is given that label's Text to write into.
        var overtime = Build.Label("Overtime", t, "");
        overtime.AddComponent<OvertimeText>().Set("text", overtime.GetComponent<Text>()).Set("stringId", "overtime");
        return hud.Set("roundTime", Build.Text("RoundTime", t)).Set("overtime", overtime.GetComponent<OvertimeText>())
            .Set("huntersWin", Build.Label("HuntersWin", t, "Hunters win")).Set("propsWin", Build.Label("PropsWin", t, "Props win"))
            .Set("nobodyWin", Build.Label("NobodyWin", t, "Nobody wins"));
    }

    static SpectatorHUD SpectatorHud(Transform ui, RoomClient client, SpectatorMode spectator) {
        // The next and previous buttons call SpectatorMode directly and are placed under
        // "controls", next to the respawn button, so turning "controls" off hides all three.
        var hud = Build.Add<SpectatorHUD>("SpectatorHUD", ui, false);
        var controls = Build.Obj("Controls", hud.transform).transform;
        Build.Button("NextButton", controls, spectator.SpectateNextPlayer);
        Build.Button("PreviousButton", controls, spectator.SpectatePrevPlayer);
        return hud.Set("controls", controls.gameObject).Set("respawnButton", Build.Button("RespawnButton", controls, client.OnRespawn))
            .Set("propCaught", Build.Label("PropCaught", hud.transform, "You were caught"));
    }

    // The feed keeps the first two children of its list: the two item templates.
    internal static GameFeed Feed(Transform ui) {
        var feed = Build.Add<GameFeed>("GameFeed", ui);
        // damageIcons gets one entry for each DamageType value, built from the value's name, so
        // adding a value to the enum adds its icon here too.
        var config = feed.gameObject.AddComponent<GameFeedConfig>().Set("hunterColor", Color.red).Set("propColor", Color.green)
            .Set("stringsIds", new GameFeedConfig.StringsIds { joinToGame = "feed_join_to_game", leftGame = "feed_left_game", died = "feed_died", respawned = "feed_respawned" })
            .Set("damageIcons", Array.ConvertAll((DamageType[])Enum.GetValues(typeof(DamageType)), d => new GameFeedConfig.DamageIcon { type = d, icon = Sprite.Create(d.ToString()) }));
        var list = Build.Obj("List", feed.transform).transform;
        // Each call makes one template under the list. The first call, "Item", becomes
        // feedTemplate and the second, "HighlightItem", becomes highlightFeedTemplate, and both
        // share the one config.
        GameObject Item(string name) {
            var item = Build.Add<GameFeedItem>(name, list);
            var t = item.transform;
            item.Set("config", config).Set("lifeTime", 5f).Set("diedIcon", Build.Image("DiedIcon", t)).Set("respawnedIcon", Build.Image("RespawnedIcon", t))
                .Set("firstNickname", Build.Text("FirstNickname", t)).Set("damageIcon", Build.Image("DamageIcon", t))
                .Set("secondNickname", Build.Text("SecondNickname", t)).Set("eventText", Build.Text("EventText", t));
            return item.gameObject;
        }
        return feed.Set("feedTemplate", Item("Item")).Set("highlightFeedTemplate", Item("HighlightItem")).Set("feedList", list);
    }

    internal static Scoreboard Board(Transform ui) {
        var board = Build.Add<Scoreboard>("Scoreboard", ui);
        // The row is an inactive template under the board, and rows go under one of two separate
        // lists, one for hunters and one for props.
        var row = Build.Add<ScoreboardRow>("Row", board.transform, false);
        var t = row.transform;
        row.Set("nickname", Build.Text("Nickname", t)).Set("score", Build.Text("Score", t)).Set("deadMark", Build.Label("Dead", t, "dead"))
            .Set("localMark", Build.Label("You", t, "you"));
        return board.Set("rowTemplate", row).Set("huntersList", Build.Obj("Hunters", board.transform).transform)
            .Set("propsList", Build.Obj("Props", board.transform).transform);
    }

    internal static MvpScreen Mvp(Transform ui, RoomClient client) {
        // The MVP screen and its rate-app banner both start inactive; MvpScreen.ShowMvp activates
        // the screen and closes the banner.
        var mvp = Build.Add<MvpScreen>("MvpScreen", ui, false);
        var t = mvp.transform;
        var banner = Build.Add<RateAppBanner>("RateAppBanner", t, false);
        banner.Set("message", Build.Text("Message", banner.transform)).Set("defaultStringId", "rate_app_default").Set("youAreBestStringId", "rate_app_best");
        // Rating notifies the client first and then closes the banner, while the close button only
        // closes it.
        Build.Button("RateButton", banner.transform, () => { client.OnRateApp(); banner.Close(); });
        Build.Button("CloseButton", banner.transform, banner.Close);
        Build.Button("LikeButton", t, client.OnLikeMvp);
        return mvp.Set("nickname", Build.Text("Nickname", t)).Set("youWon", Build.Label("YouWon", t, "You are the best!")).Set("likes", Build.Text("Likes", t))
            .Set("countdown", Build.Text("Countdown", t)).Set("rateAppBanner", banner);
    }
}
