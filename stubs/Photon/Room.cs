// Stand-in for the multiplayer service's players, rooms and sign-in values (PhotonPlayer, RoomInfo, Room, RoomOptions, TypedLobby, AuthenticationValues): plain data held in process.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    public PhotonPlayer(bool isLocal, int actorID, string name) { IsLocal = isLocal; ID = actorID; NickName = name; }
    public int ID { get; internal set; }
    public string NickName { get; set; }
    public string UserId { get; set; }
    public bool IsLocal { get; }
    public bool IsMasterClient => PhotonNetwork.room != null && PhotonNetwork.room.master == this;
    public Hashtable CustomProperties { get; } = new Hashtable();
    /// <summary>
    /// expectedValues and webForward are ignored, and the merge is immediate with no
    /// properties-changed callback; PUN applies expectedValues as a check-and-swap and reports
    /// changes through OnPhotonPlayerPropertiesChanged.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false) => CustomProperties.Merge(propertiesToSet);
    public static PhotonPlayer Find(int id) => System.Array.Find(PhotonNetwork.playerList, p => p.ID == id);
    public override string ToString() => "#" + ID + " '" + NickName + "'";
}

public class RoomInfo
{
    public RoomInfo(string name, Hashtable properties) { Name = name; CustomProperties.Merge(properties); }
    public string Name { get; }
    public virtual int PlayerCount { get; set; }
    public int MaxPlayers { get; set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal PhotonPlayer master;
    internal int lastActor;
    internal Room(string name, Hashtable properties, int maxPlayers) : base(name, properties) { MaxPlayers = maxPlayers; }
    public override int PlayerCount { get => players.Count; set { } }
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false) => CustomProperties.Merge(propertiesToSet);
    internal void Join(PhotonPlayer player)
    {
        player.ID = ++lastActor;
        players.Add(player);
        if (master == null) master = player;
    }
}

public class RoomOptions
{
    public bool PublishUserId;
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public enum CustomAuthenticationType : byte { Custom = 0, None = byte.MaxValue }

public class AuthenticationValues
{
    internal readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
    public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;
    public string UserId { get; set; }
    public void AddAuthParameter(string key, string value) => parameters[key] = value;
}
