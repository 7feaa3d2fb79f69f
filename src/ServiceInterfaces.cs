/*
 * Contracts for the outside services the game talks to: the game backend (login, version and data
 * loading, the profile, nickname, charges, coin and charge packs, purchases, rate-app phase), the
 * player profile it exposes, the multiplayer connection with its lobby and room state, analytics
 * events, and video ads. Slow operations answer through callbacks, Action<bool> for success or
 * failure and Action<PurchaseResult> for purchases, rather than through return values. Changes
 * that arrive later are announced by events.
 */
using System;

public interface IGameService
{
    bool IsReady { get; }
    string ActualGameVersion { get; }
    VideoAdReward VideoAdReward { get; }
    /// <summary>
    /// Every member of IPlayerProfile is a getter, so any change to the profile has to go through
    /// IGameService's methods.
    /// </summary>
    IPlayerProfile Profile { get; }

    event Action NicknameChanged;
    event Action CoinsChanged;
    event Action ChargesChanged;

    void Login(Action<bool> callback);
    void Logout();
    void LoadActualGameVersion(Action<bool> callback);
    void LoadGameData(Action<bool> callback);
    void LoadPlayerData(Action<bool> callback);

    bool IsValidNickname(string nickname);
    void SetNickname(string nickname);
    void ConsumeRespawnCharge();
    void ConsumeAbilityCharge(Ability ability);
    void GiveVideoAdReward();

    /// <summary>
    /// Each pack can be looked up either by its name or by its position.
    /// </summary>
    CoinsPack GetCoinsPack(string packName);
    CoinsPack GetCoinsPackAt(int index);
    ChargesPack GetChargesPack(string packName);
    ChargesPack GetChargesPackAt(int index);
    void BuyCoins(string packName, Action<PurchaseResult> callback);
    void BuyCharges(string packName, Action<PurchaseResult> callback);

    /// <summary>
    /// The profile shows the phase read-only, and this is the member that sets it.
    /// </summary>
    void SetRateAppPhase(RateAppPhase phase);
}

public interface IPlayerProfile
{
    string Id { get; }
    bool IsNewPlayer { get; }
    string Nickname { get; }
    int Coins { get; }
    string Avatar { get; }
    string Skin { get; }
    string Pose { get; }
    string Weapon { get; }
    int RespawnCharge { get; }
    int AbilityCharge { get; }
    bool HasRealMoneyPayment { get; }
    RateAppPhase RateAppPhase { get; }
}

public interface IMultiplayerService
{
    /// <summary>
    /// Version is the only member of IMultiplayerService that can be written.
    /// </summary>
    string Version { get; set; }
    bool InsideLobby { get; }
    /// <summary>
    /// PlaysLobbyPage reads this and LobbyRooms on each refresh while it is shown, and lists only
    /// the rooms that RoomUtility.IsRoomValid accepts.
    /// </summary>
    int PlayerTotal { get; }
    RoomInfo[] LobbyRooms { get; }
    bool InsideRoom { get; }
    /// <summary>
    /// InsideRoom answers whether the player is in a room, and InRoom gives that room.
    /// </summary>
    Room InRoom { get; }
    PhotonPlayer LocalPlayer { get; }
    PhotonPlayer[] PlayersInRoom { get; }

    event Action LeftRoom;
    event Action<DisconnectCause> ConnectionFail;

    void Connect();
    void Disconnect();
}

public interface IAnalyticsService
{
    void SetUserId(string id);

    /// <summary>
    /// This overload takes the receipt and signature of the store purchase as well as the price,
    /// where OnBuyCoinsPack takes only the pack and the coins.
    /// </summary>
    void OnBuyCoinsPackViaGooglePlay(string currency, int amount, string packName, string receipt, string signature);
    void OnBuyCoinsPack(string packName, int coins);
    void OnBuyChargesPack(string packName, int respawnCharge, int abilityCharge);
    /// <summary>
    /// The charges are passed separately for respawns and abilities, as they are for a bought
    /// charges pack.
    /// </summary>
    void OnVideoAdReward(int respawnCharge, int abilityCharge);
    void OnRateApp(string from);

    void OnJoinToLobby();
    void OnLeaveLobby();
    void OnJoinToRoom();
    void OnLeaveRoom();

    void OnUsedRespawn(int charge);
    void OnUsedAbility(int charge, AnalyticsAbility ability);
    void OnPlayerSpawned();
    void OnPlayerDied();
    void OnRoundBegin(AnalyticsTeam team);
    void OnRoundEnd(AnalyticsWinner winner);
    void OnMatchEnd();

    /// <summary>
    /// These three carry log messages by severity to analytics.
    /// </summary>
    void OnLogInfo(string message);
    void OnLogWarning(string message);
    void OnLogError(string message);
}

public interface IAdvertisementService
{
    bool CanPlayVideo { get; }
    bool CanPlayRewardedVideo { get; }

    void PlayVideo();
    /// <summary>
    /// PlayVideo's callback takes no argument, while the rewarded one receives a bool.
    /// </summary>
    void PlayVideo(Action callback);
    void PlayRewardedVideo(Action<bool> callback);
}
