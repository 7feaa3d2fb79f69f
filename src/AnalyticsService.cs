/*
 * Forwards shop, reward, log and gameplay events to GameAnalytics, and keeps per-room and
 * per-round counters in two structs that are turned into design events when a round ends or the
 * room is left. The lobby and room join methods set the stage used in shop event names and record
 * start times. The round and spawn callbacks then change the counters, relying on OnJoinToRoom and
 * OnRoundBegin having run first to reset them. Durations are sent in minutes of unscaled time.
 */
using GameAnalyticsSDK;
using UnityEngine;


public class AnalyticsService : MonoBehaviour, IAnalyticsService
{
    /// <summary>
    /// Its name is appended to shop event types, such as "ShopLobby" or "ShopRoom". It stays None
    /// until the first join.
    /// </summary>
    private enum GameStage { None, Lobby, Room }
    

    private GameStage gameStage;

    private float joinToLobbyTime;
    private float joinToRoomTime;


    private RoomSession roomSession;
    private RoundSession roundSession;



    private void Start()
    {
        
    }

    public void SetUserId(string id)
    {
        GameAnalytics.SetCustomId(id);
    }
    

    public void OnBuyCoinsPackViaGooglePlay(string currency, int amount, string packName, string receipt, string signature)
    {
        // The enum is converted to text by its name, so a purchase made while in a room is tagged
        // "ShopRoom".
        GameAnalytics.NewBusinessEventGooglePlay(currency, amount, "CoinsPacks", packName, "Shop" + gameStage, receipt, signature);
    }

    public void OnBuyCoinsPack(string packName, int coins)
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Coins", coins, "Shop" + gameStage, packName);
    }

    public void OnBuyChargesPack(string packName, int respawnCharge, int abilityCharge)
    {
        // A charge of zero skips its event, so a pack that holds only ability charges sends a
        // single resource event.
        if (respawnCharge > 0) { GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Respawn", respawnCharge, "Shop" + gameStage, packName); }
        if (abilityCharge > 0) { GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Ability", abilityCharge, "Shop" + gameStage, packName); }
    }

    public void OnVideoAdReward(int respawnCharge, int abilityCharge)
    {
        if (respawnCharge > 0) { GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Respawn", respawnCharge, "Reward", "VideoAd"); }
        if (abilityCharge > 0) { GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Ability", abilityCharge, "Reward", "VideoAd"); }
    }

    public void OnRateApp(string from)
    {
        GameAnalytics.NewDesignEvent("Player:RateApp:" + from);
    }

    

    public void OnJoinToLobby()
    {
        gameStage = GameStage.Lobby;
        joinToLobbyTime = Time.unscaledTime;
    }

    public void OnLeaveLobby()
    {
        SendLobbySession();
    }

    public void OnJoinToRoom()
    {
        gameStage = GameStage.Room;
        joinToRoomTime = Time.unscaledTime;

        // A new struct zeroes every room counter and resets the state to None, so counts do not
        // carry over from the previous room.
        roomSession = new RoomSession();
    }

    public void OnLeaveRoom()
    {
        SendRoomSession();
        SendRoundsPerRoom();
        SendLeaveRoomCause();
    }



    public void OnUsedRespawn(int charge)
    {
        // The counters are fields of structs stored directly in class fields, so these increments
        // change the stored values. Copying a struct into a local variable first would lose the
        // change.
        roomSession.respawnsUsed++;
        // Stores the charge left after the use, so the leave-room cause can tell whether the
        // player ran out of respawns.
        roomSession.respawnCharge = charge;
        roundSession.respawns++;
    }

    public void OnUsedAbility(int charge, AnalyticsAbility ability)
    {
        roomSession.abilitiesUsed++;
        roomSession.abilityCharge = charge;
        roundSession.abilities++;
        // Abilities other than grenade and polymorph raise only the total count.
        switch (ability)
        {
            case AnalyticsAbility.Grenade: roundSession.grenades++; break;
            case AnalyticsAbility.Polymorph: roundSession.polymorphs++; break;
        }
    }

    public void OnPlayerSpawned()
    {
        roomSession.spawnsTotal++;
        roundSession.playerAlive = true;
        roundSession.playerWasSpawned = true;
    }

    public void OnPlayerDied()
    {
        roundSession.deaths++;
        roundSession.playerAlive = false;
    }

    public void OnRoundBegin(AnalyticsTeam team)
    {
        roomSession.state = RoomState.RoundBegan;

        // Replacing the struct resets every round counter and both the spawned and alive flags.
        roundSession = new RoundSession();
        roundSession.beginTime = Time.unscaledTime;
        roundSession.playerTeam = team;
    }

    public void OnRoundEnd(AnalyticsWinner winner)
    {
        roomSession.rounds++;
        roomSession.state = RoomState.RoundEnded;

        // Rounds in which the player never spawned still raise the room's round count, but they
        // send no per-round events.
        if (roundSession.playerWasSpawned)
        {
            SendRoundDuration();
            SendWinner(winner);
            SendRespawnsPerRound();
            SendAbilitiesPerRound();
            SendDeathsPerRound();
        }
    }

    public void OnMatchEnd()
    {
        roomSession.state = RoomState.MatchEnded;
    }



    private void SendLobbySession()
    {
        // Unscaled seconds divided by 60 gives minutes. Joining at 30 s and leaving at 150 s sends
        // 2.
        float duration = (Time.unscaledTime - joinToLobbyTime) / 60;
        GameAnalytics.NewDesignEvent("Player:LobbySession", duration);
    }

    private void SendRoomSession()
    {
        float duration = (Time.unscaledTime - joinToRoomTime) / 60;
        GameAnalytics.NewDesignEvent("Player:RoomSession", duration);
    }

    private void SendRoundsPerRoom()
    {
        // A room left before any round ended sends no rounds count.
        if (roomSession.rounds > 0) { GameAnalytics.NewDesignEvent("Player:RoundsPerRoom", roomSession.rounds); }
    }

    /// <summary>
    /// Sends at most one cause, checked in this order: never spawned, left while dead during or
    /// after a round, left while the match end is shown. A player who leaves alive in the middle of
    /// a round sends nothing.
    /// </summary>
    private void SendLeaveRoomCause()
    {
        if (roomSession.spawnsTotal == 0)
        {
            GameAnalytics.NewDesignEvent("Player:LeaveRoom:BeforePlay");
            return;
        }

        if
        (
            roomSession.state == RoomState.RoundBegan ||
            roomSession.state == RoomState.RoundEnded
        )
        {
            if (roundSession.playerWasSpawned && !roundSession.playerAlive)
            {
                // A player who used 3 respawns and has 0 charge left is reported as OutOfRespawn.
                // One who never respawned gets the plain AfterDeath event, even with 0 charge.
                if (roomSession.respawnsUsed > 0 && roomSession.respawnCharge == 0)
                {
                    GameAnalytics.NewDesignEvent("Player:LeaveRoom:AfterDeath:OutOfRespawn");
                }
                else
                {
                    GameAnalytics.NewDesignEvent("Player:LeaveRoom:AfterDeath");
                }
                return;
            }
        }

        if (roomSession.state == RoomState.MatchEnded)
        {
            GameAnalytics.NewDesignEvent("Player:LeaveRoom:DuringMvp");
            return;
        }
    }

    private void SendRoundDuration()
    {
        float duration = (Time.unscaledTime - roundSession.beginTime) / 60;
        GameAnalytics.NewDesignEvent("Player:RoundDuration", duration);
    }

    private void SendWinner(AnalyticsWinner winner)
    {
        if (winner == AnalyticsWinner.Hunters)
        {
            GameAnalytics.NewDesignEvent("Player:HuntersWin");
        }
        else if (winner == AnalyticsWinner.Props)
        {
            GameAnalytics.NewDesignEvent("Player:PropsWin");
        }
    }

    private void SendRespawnsPerRound()
    {
        if (roundSession.respawns > 0) { GameAnalytics.NewDesignEvent("Player:RespawnsPerRound", roundSession.respawns); }
    }

    private void SendAbilitiesPerRound()
    {
        // Only one ability event is sent per round. When grenades were used, the polymorph count
        // is not reported.
        if (roundSession.grenades > 0)
        {
            GameAnalytics.NewDesignEvent("Player:AbilitiesPerRound:Grenade", roundSession.grenades);
        }
        else if (roundSession.polymorphs > 0)
        {
            GameAnalytics.NewDesignEvent("Player:AbilitiesPerRound:Polymorph", roundSession.polymorphs);
        }
    }

    private void SendDeathsPerRound()
    {
        if (roundSession.deaths > 0) { GameAnalytics.NewDesignEvent("Player:DeathsPerRound", roundSession.deaths); }
    }



    public void OnLogInfo(string message)
    {
        // Log messages become GameAnalytics error events with the matching severity.
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Info, message);
    }

    public void OnLogWarning(string message)
    {
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, message);
    }

    public void OnLogError(string message)
    {
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, message);
    }



    /// <summary>
    /// Counters for the current room, replaced on every OnJoinToRoom.
    /// </summary>
    private struct RoomSession
    {
        public RoomState state;

        public int rounds;

        public int spawnsTotal;
        public int respawnsUsed;
        public int respawnCharge;

        public int abilitiesUsed;
        public int abilityCharge;
    }

    /// <summary>
    /// Counters for the current round, replaced on every OnRoundBegin. Before the first round all
    /// fields hold their defaults.
    /// </summary>
    private struct RoundSession
    {
        public float beginTime;

        public bool playerAlive;
        public bool playerWasSpawned;

        public AnalyticsTeam playerTeam;

        public int respawns;

        public int abilities;
        public int grenades;
        public int polymorphs;

        public int deaths;
    }

    private enum RoomState { None, RoundBegan, RoundEnded, MatchEnded }
}
