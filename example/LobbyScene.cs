using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The "Lobby" scene: balances, both shops, the settings window, the rooms page and the Play button.
public static class LobbyScene {
    public static void Create() {
        var lobby = Build.Add<LobbyStarter>("Lobby").transform;

        var coins = Build.Text("Coins", lobby);
        coins.gameObject.AddComponent<CoinsBalance>().Set("coinsText", coins);
        var charges = Build.Add<ChargesBalance>("Charges", lobby);
        charges.Set("respawnChargeText", Build.Text("Respawn", charges.transform))
            .Set("abilityChargeText", Build.Text("Ability", charges.transform));

        var coinsShop = CoinsShop(lobby);
        var chargesShop = ChargesShop(lobby, coinsShop);
        var settings = Settings(lobby);
        PlaysPage(lobby);

        Build.Button("CoinsShop", lobby, () => coinsShop.gameObject.SetActive(true));
        Build.Button("ChargesShop", lobby, () => chargesShop.SetActive(true));
        Build.Button("Settings", lobby, () => settings.SetActive(true));
        // The room's debug start makes its own connection and test room; nothing joins a room from here.
        Build.Button("Play", lobby, () => {
            Game.My.Multiplayer.Disconnect();
            SceneManager.LoadScene("Room");
        });
    }

    internal static CoinsShopWindow CoinsShop(Transform lobby, GameScreen covered = null) {
        var window = Window<CoinsShopWindow>("CoinsShopWindow", lobby, covered);
        var t = window.transform;
        var items = new CoinsPackItem[4];
        for (int i = 0; i < items.Length; i++) {
            var item = items[i] = Build.Add<CoinsPackItem>("Pack" + (i + 1), t);
            item.header = Build.Text("Header", item.transform);
            item.coins = Build.Text("Coins", item.transform);
            item.price = Build.Text("Price", item.transform);
            item.onBuyCoinsPack = new BuyCoinsPackEvent();
            item.onBuyCoinsPack.AddListener(window.OnBuyCoins);
            Build.Button("Buy", item.transform, item.OnBuy);
        }
        window.Set("purchasingScreen", Build.Label("Purchasing", t, "Purchasing...")).Set("bonusColor", Color.green).Set("headerStringId", "coins_pack_header")
            .Set("coinsPacksItems", items);
        Close(t);
        return window;
    }

    internal static GameObject ChargesShop(Transform lobby, CoinsShopWindow coinsShop, GameScreen covered = null) {
        var window = Window<ChargesShopWindow>("ChargesShopWindow", lobby, covered);
        var t = window.transform;
        var items = new ChargesPackItem[3];
        for (int i = 0; i < items.Length; i++) {
            var item = items[i] = Build.Add<ChargesPackItem>("Pack" + (i + 1), t);
            item.charge = Build.Text("Charge", item.transform);
            item.coins = Build.Text("Coins", item.transform);
            item.onBuyChargesPack = new BuyChargesPackEvent();
            item.onBuyChargesPack.AddListener(window.OnBuyCharges);
            Build.Button("Buy", item.transform, item.OnBuy);
        }
        var lackFunds = new UnityEvent();
        lackFunds.AddListener(() => {
            coinsShop.ComeFrom = window.gameObject;
            window.gameObject.SetActive(false);
            coinsShop.gameObject.SetActive(true);
        });
        window.Set("purchasingScreen", Build.Label("Purchasing", t, "Purchasing...")).Set("chargesPacksItems", items).Set("onLackFunds", lackFunds)
            .Set("freeRespawnText", Build.Text("FreeRespawn", t)).Set("freeAbilityText", Build.Text("FreeAbility", t))
            .Set("notAvailablePanel", Build.Text("NotAvailable", t, "Not available in a room").gameObject);
        Build.Button("FreeCharges", t, window.OnGetFreeCharges);
        Close(t);
        return window.gameObject;
    }

    internal static GameObject Settings(Transform lobby, GameScreen covered = null) {
        var window = Window<SettingsWindow>("SettingsWindow", lobby, covered);
        var t = window.transform;
        var group = Build.Add<ToggleGroup>("Languages", t);
        var languages = new[] { SystemLanguage.English, SystemLanguage.Russian };
        var toggles = new Toggle[languages.Length];
        for (int i = 0; i < languages.Length; i++) {
            toggles[i] = Build.Toggle(languages[i].ToString(), group.transform, group);
            toggles[i].gameObject.AddComponent<LanguageButton>().language = languages[i];
            toggles[i].gameObject.AddComponent<UISoundEffect>().Set("audioTag", UISoundEffect.AudioTag.Check);
        }
        var switched = new UnityEvent();
        switched.AddListener(() => SceneManager.LoadScene("Lobby"));
        window.Set("volumeSlider", Build.Slider("Volume", t)).Set("languageGroup", group).Set("languages", toggles)
            .Set("sensitivitySlider", Build.Slider("Sensitivity", t))
            .Set("verticalInversionToggle", Build.Toggle("VerticalInversion", t))
            .Set("floatingJoystickToggle", Build.Toggle("FloatingJoystick", t))
            .Set("autoAimToggle", Build.Toggle("AutoAim", t)).Set("autoShootToggle", Build.Toggle("AutoShoot", t))
            .Set("onLanguageSwitched", switched);
        Build.Button("Community", t, window.OnOpenCommunity);
        Close(t);
        return window.gameObject;
    }

    internal static PlaysLobbyPage PlaysPage(Transform lobby) {
        var page = Build.Add<PlaysLobbyPage>("Rooms", lobby);
        var template = Build.Text("Room", page.transform);
        template.gameObject.SetActive(false);
        return page.Set("playersTotal", Build.Text("PlayersTotal", page.transform)).Set("roomTemplate", template)
            .Set("roomList", Build.Obj("List", page.transform).transform).Set("roomStringId", "lobby_room");
    }

    // A closed window; one over a game screen hides it while open. The triggers come before the window's own component,
    // so that a window reopened from another's OnDisable (the coins shop's way back) keeps the screen hidden.
    static T Window<T>(string name, Transform parent, GameScreen covered) where T : Component {
        var go = Build.Obj(name, parent, false);
        if (covered != null) {
            var (hide, show) = (new UnityEvent(), new UnityEvent());
            hide.AddListener(covered.Hide);
            show.AddListener(covered.Show);
            go.AddComponent<EventTriggerOnEnable>().Set("onEnable", hide);
            go.AddComponent<EventTriggerOnDisable>().Set("onDisable", show);
        }
        return go.AddComponent<T>();
    }

    static void Close(Transform window) {
        Build.Button("Close", window, () => window.gameObject.SetActive(false));
    }
}
