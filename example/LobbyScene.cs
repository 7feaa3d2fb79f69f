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

        Btn("CoinsShop", lobby, () => coinsShop.gameObject.SetActive(true));
        Btn("ChargesShop", lobby, () => chargesShop.SetActive(true));
        Btn("Settings", lobby, () => settings.SetActive(true));
        // The room's debug start makes its own connection and test room; nothing joins a room from here.
        Btn("Play", lobby, () => {
            Game.My.Multiplayer.Disconnect();
            SceneManager.LoadScene("Room");
        });
    }

    static CoinsShopWindow CoinsShop(Transform lobby) {
        var window = Build.Add<CoinsShopWindow>("CoinsShopWindow", lobby, false);
        var t = window.transform;
        var items = new CoinsPackItem[4];
        for (int i = 0; i < items.Length; i++) {
            var item = items[i] = Build.Add<CoinsPackItem>("Pack" + (i + 1), t);
            item.header = Build.Text("Header", item.transform);
            item.coins = Build.Text("Coins", item.transform);
            item.price = Build.Text("Price", item.transform);
            item.onBuyCoinsPack = new BuyCoinsPackEvent();
            item.onBuyCoinsPack.AddListener(window.OnBuyCoins);
            Btn("Buy", item.transform, item.OnBuy);
        }
        window.Set("purchasingScreen", Purchasing(t)).Set("bonusColor", Color.green).Set("headerStringId", "coins_pack_header")
            .Set("coinsPacksItems", items);
        Close(t);
        return window;
    }

    static GameObject ChargesShop(Transform lobby, CoinsShopWindow coinsShop) {
        var window = Build.Add<ChargesShopWindow>("ChargesShopWindow", lobby, false);
        var t = window.transform;
        var items = new ChargesPackItem[3];
        for (int i = 0; i < items.Length; i++) {
            var item = items[i] = Build.Add<ChargesPackItem>("Pack" + (i + 1), t);
            item.charge = Build.Text("Charge", item.transform);
            item.coins = Build.Text("Coins", item.transform);
            item.onBuyChargesPack = new BuyChargesPackEvent();
            item.onBuyChargesPack.AddListener(window.OnBuyCharges);
            Btn("Buy", item.transform, item.OnBuy);
        }
        var lackFunds = new UnityEvent();
        lackFunds.AddListener(() => {
            coinsShop.ComeFrom = window.gameObject;
            window.gameObject.SetActive(false);
            coinsShop.gameObject.SetActive(true);
        });
        window.Set("purchasingScreen", Purchasing(t)).Set("chargesPacksItems", items).Set("onLackFunds", lackFunds)
            .Set("freeRespawnText", Build.Text("FreeRespawn", t)).Set("freeAbilityText", Build.Text("FreeAbility", t))
            .Set("notAvailablePanel", Build.Text("NotAvailable", t, "Not available in a room").gameObject);
        Btn("FreeCharges", t, window.OnGetFreeCharges);
        Close(t);
        return window.gameObject;
    }

    static GameObject Settings(Transform lobby) {
        var window = Build.Add<SettingsWindow>("SettingsWindow", lobby, false);
        var t = window.transform;
        var group = Build.Add<ToggleGroup>("Languages", t);
        var languages = new[] { SystemLanguage.English, SystemLanguage.Russian };
        var toggles = new Toggle[languages.Length];
        for (int i = 0; i < languages.Length; i++) {
            toggles[i] = Build.Toggle(languages[i].ToString(), group.transform, false, group);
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
        Btn("Community", t, window.OnOpenCommunity);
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

    static GameObject Purchasing(Transform window) {
        var screen = Build.Text("Purchasing", window, "Purchasing...").gameObject;
        screen.SetActive(false);
        return screen;
    }

    static Button Btn(string name, Transform parent, System.Action onClick) {
        var button = Build.Button(name, parent, onClick);
        button.gameObject.AddComponent<UISoundEffect>();
        return button;
    }

    static void Close(Transform window) {
        Btn("Close", window, () => window.gameObject.SetActive(false));
    }
}
