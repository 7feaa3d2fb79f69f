/// <summary>
/// Plain data passed between services and screens: coin and charge shop packs, video ad rewards,
/// the MVP record sent as a string array, and the keys for Photon player and room custom
/// properties.
/// </summary>
public struct CoinsPack
{
    public string name;
    public string localizedPrice;
    public int coins;
    public int bonus;
    public int total;
}

public struct ChargesPack
{
    public string name;
    public int coinsPrice;
    public int respawnCharge;
    public int abilityCharge;
}

public struct VideoAdReward
{
    public int respawnCharge;
    public int abilityCharge;
}

public class MvpInfo
{
    public string playerId;
    public string nickname;
    public string skin;
    public string pose;
    public string weapon;

    public string[] ToArray()
    {
        return new string[] { playerId, nickname, skin, pose, weapon };
    }

    /// <summary>
    /// Uses the same five-slot order as ToArray; an array with fewer than five values throws.
    /// </summary>
    public static MvpInfo Parse(string[] values)
    {
        return new MvpInfo
        {
            playerId = values[0],
            nickname = values[1],
            skin = values[2],
            pose = values[3],
            weapon = values[4]
        };
    }
}

public static class PlayerProps
{
    public const string Team = "TM";
    public const string IsAlive = "AL";
}

public static class RoomProps
{
    /// <summary>
    /// Lobby room entries also carry this key, so the lobby can read a room's level before joining
    /// it.
    /// </summary>
    public const string Level = "LV";
    public const string RoomState = "ST";
    public const string RoundBeginTime = "RB";
    public const string RoundRunTime = "RR";
    public const string RoundEndTime = "RE";
    public const string MatchEndTime = "ME";
}
