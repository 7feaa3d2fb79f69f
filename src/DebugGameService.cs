/*
 * Implements the game service locally, without a server. It serves a player profile built from
 * debug settings, fixed coin and charge packs, and simulated login and purchases that answer after
 * a two-second coroutine delay. Purchases and charge use change the profile at once, then raise
 * change events and report to the analytics component on the same GameObject. The profile is
 * created the first time Profile is read, and the methods that change it use the field directly,
 * so Profile must be read before any of them is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebugGameService : MonoBehaviour, IGameService
{
    public class PlayerProfile : IPlayerProfile
    {
        public string Id { get; set; }
        public bool IsNewPlayer { get; set; }
        public string Nickname { get; set; }
        public int Coins { get; set; }

        public string Avatar { get; set; }
        public string Skin { get; set; }
        public string Pose { get; set; }
        public string Weapon { get; set; }

        public int RespawnCharge { get; set; }
        public int AbilityCharge { get; set; }

        public bool HasRealMoneyPayment { get; set; }
        public RateAppPhase RateAppPhase { get; set; }
    }

    /// <summary>
    /// Read from Game.My in Awake; it supplies the starting coins, items and charges for a new
    /// profile.
    /// </summary>
    private DebugSettings debug;
    private PlayerProfile profile;
    
    /// <summary>
    /// Found with GetComponent, so the analytics component must sit on the same GameObject for
    /// charge use and purchases to be reported.
    /// </summary>
    private IAnalyticsService analyticsService;

    private bool firstLoginResult = true;

    /// <summary>
    /// Array order defines the pack indices used by GetCoinsPackAt and GetChargesPackAt. Each name
    /// is also the dictionary key filled in Awake.
    /// </summary>
    private string[] coinsPacks = new string[]    { "100coins",   "275coins",     "575coins",     "1500coins"     };
    private string[] chargesPacks = new string[]  { "10respawn",  "20ability",    "300charges"                    };

    private Dictionary<string, CoinsPack> coinsPacksByName = new Dictionary<string, CoinsPack>();
    private Dictionary<string, ChargesPack> chargesPacksByName = new Dictionary<string, ChargesPack>();


    public bool IsReady { get; private set; }

    public string ActualGameVersion { get { return "1.0"; } }

    /// <summary>
    /// A new value is built on each read. Every rewarded video grants 1 respawn charge and 2
    /// ability charges.
    /// </summary>
    public VideoAdReward VideoAdReward { get { return new VideoAdReward() { respawnCharge = 1, abilityCharge = 2 }; } }

    public IPlayerProfile Profile
    {
        get
        {
            if (profile == null) { profile = CreateProfile(); }
            return profile;
        }
    }


    public event Action NicknameChanged;
    public event Action CoinsChanged;
    public event Action ChargesChanged;

    private void Awake()
    {
        debug = Game.My.DebugSettings;
        analyticsService = GetComponent<IAnalyticsService>();

        // The total is coins plus bonus, for example 250 + 25 = 275 for the second pack. BuyCoins
        // credits the total.
        coinsPacksByName.Add(coinsPacks[0], new CoinsPack { name = coinsPacks[0], coins = 100, bonus = 0, total = 100, localizedPrice = "1,99 $" });
        coinsPacksByName.Add(coinsPacks[1], new CoinsPack { name = coinsPacks[1], coins = 250, bonus = 25, total = 275, localizedPrice = "4,99 $" });
        coinsPacksByName.Add(coinsPacks[2], new CoinsPack { name = coinsPacks[2], coins = 500, bonus = 75, total = 575, localizedPrice = "9,99 $" });
        coinsPacksByName.Add(coinsPacks[3], new CoinsPack { name = coinsPacks[3], coins = 1000, bonus = 500, total = 1500, localizedPrice = "19,99 $" });

        chargesPacksByName.Add(chargesPacks[0], new ChargesPack { name = chargesPacks[0], coinsPrice = 50, respawnCharge = 10 });
        chargesPacksByName.Add(chargesPacks[1], new ChargesPack { name = chargesPacks[1], coinsPrice = 50, abilityCharge = 20 });
        // Charge packs are priced in coins. This one costs 500 coins for 100 respawn charges and
        // 200 ability charges.
        chargesPacksByName.Add(chargesPacks[2], new ChargesPack { name = chargesPacks[2], coinsPrice = 500, respawnCharge = 100, abilityCharge = 200 });
    }

    private void Start()
    {
    }

    private PlayerProfile CreateProfile()
    {
        // Random.Range with ints excludes the maximum, so ids run from 100 to 999 and nicknames
        // look like "Player417".
        string id = UnityEngine.Random.Range(100, 1000).ToString();
        PlayerProfile p = new PlayerProfile();
        p.Id = id;
        p.Nickname = "Player" + id;
        p.Coins = debug.player.coins;
        p.Avatar = debug.player.avatar.name;
        p.Skin = debug.player.skin.name;
        p.Pose = debug.player.pose.name;
        p.Weapon = debug.player.weapon.name;
        p.RespawnCharge = debug.player.respawnCharge;
        p.AbilityCharge = debug.player.abilityCharge;
        p.HasRealMoneyPayment = false;
        p.RateAppPhase = RateAppPhase.Idle;
        return p;
    }

    public void Login(Action<bool> callback)
    {
        // The result arrives after 2 seconds. IsReady is set just before the callback, so the
        // callback can already read it.
        DelayedCallback
        (
            2f,
            () => 
            { 
                IsReady = firstLoginResult;                             
                callback(firstLoginResult);

                firstLoginResult = true; //after first login failed and player trying login again - set true for success                
            }
        );
    }

    public void Logout()
    {
        IsReady = false;
    }

    /// <summary>
    /// These loads have nothing to fetch and report success synchronously.
    /// </summary>
    public void LoadActualGameVersion(Action<bool> callback) { callback(true); }

    public void LoadGameData(Action<bool> callback) { callback(true); }

    public void LoadPlayerData(Action<bool> callback) { callback(true); }



    /// <summary>
    /// Both bounds are inclusive: "abc" and a 12-character name pass, while 2 or 13 characters
    /// fail.
    /// </summary>
    public bool IsValidNickname(string nickname) { return nickname.Length >= 3 && nickname.Length <= 12; }

    public void SetNickname(string nickname)
    {
        profile.Nickname = nickname;
        if (NicknameChanged != null) { NicknameChanged(); }
    }



    public void ConsumeRespawnCharge()
    {
        // Listeners are notified first, then analytics receives the new remaining count.
        profile.RespawnCharge--;
        if (ChargesChanged != null) { ChargesChanged(); }
        analyticsService.OnUsedRespawn(profile.RespawnCharge);
    }

    public void ConsumeAbilityCharge(Ability ability)
    {
        profile.AbilityCharge--;
        if (ChargesChanged != null) { ChargesChanged(); }
        analyticsService.OnUsedAbility(profile.AbilityCharge, ability.ToAnalytics());
    }

    public void GiveVideoAdReward()
    {
        profile.RespawnCharge += VideoAdReward.respawnCharge;
        profile.AbilityCharge += VideoAdReward.abilityCharge;
        if (ChargesChanged != null) { ChargesChanged(); }
        analyticsService.OnVideoAdReward(VideoAdReward.respawnCharge, VideoAdReward.abilityCharge);
    }



    /// <summary>
    /// An unknown name throws KeyNotFoundException from the dictionary indexer. An index outside
    /// 0–3 for coins or 0–2 for charges throws from the array.
    /// </summary>
    public CoinsPack GetCoinsPack(string packName) { return coinsPacksByName[packName]; }
    public CoinsPack GetCoinsPackAt(int index) { return coinsPacksByName[coinsPacks[index]]; }

    public ChargesPack GetChargesPack(string packName) { return chargesPacksByName[packName]; }
    public ChargesPack GetChargesPackAt(int index) { return chargesPacksByName[chargesPacks[index]]; }

    public void BuyCoins(string packName, Action<PurchaseResult> callback)
    {
        if (Log.level >= Debug.Level.Info) { Debug.Log("Buy coins pack: " + packName); }
        CoinsPack pack = coinsPacksByName[packName];
        // Coins are credited before the delayed callback, so the profile already shows the new
        // balance during the 2-second wait, while CoinsChanged fires only afterwards.
        profile.Coins += coinsPacksByName[packName].total;
        profile.HasRealMoneyPayment = true;
        analyticsService.OnBuyCoinsPack(packName, pack.total);
        DelayedCallback
        (
            2f,
            () =>
            {
                callback(PurchaseResult.Success);
                if (CoinsChanged != null) { CoinsChanged(); }
            }
        );
    }

    public void BuyCharges(string packName, Action<PurchaseResult> callback)
    {
        if (Log.level >= Debug.Level.Info) { Debug.Log("Buy charges pack: " + packName); }
        ChargesPack pack = chargesPacksByName[packName];
        // Price and charges apply immediately. For example, "10respawn" takes 50 coins and adds 10
        // respawn charges.
        profile.Coins -= pack.coinsPrice;
        profile.RespawnCharge += pack.respawnCharge;
        profile.AbilityCharge += pack.abilityCharge;
        analyticsService.OnBuyChargesPack(packName, pack.respawnCharge, pack.abilityCharge);
        DelayedCallback
        (
            2f,
            () =>
            {
                callback(PurchaseResult.Success);
                if (CoinsChanged != null) { CoinsChanged(); }
                if (ChargesChanged != null) { ChargesChanged(); }
            }
        );
    }



    public void SetRateAppPhase(RateAppPhase phase)
    {
        profile.RateAppPhase = phase;
    }



    private void DelayedCallback(float delay, Action callback)
    {
        StartCoroutine(DelayedCallback_Coroutine(delay, callback));
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so a time scale of zero holds the callback. The coroutine
    /// ends without calling back if the GameObject is deactivated or destroyed first.
    /// </summary>
    private IEnumerator DelayedCallback_Coroutine(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
