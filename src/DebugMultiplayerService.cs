/*
 * Wraps PhotonNetwork behind the multiplayer service interface. In Photon offline mode it answers
 * from locally generated players and rooms instead of the network. Each property checks
 * PhotonNetwork.offlineMode on every read, so the generated lists are used only while offline mode
 * is on. Photon connection failures and room leaving are passed on through the ConnectionFail and
 * LeftRoom events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class DebugMultiplayerService : MonoBehaviour, IMultiplayerService
{
    /// <summary>
    /// Combined with Version to form the game version sent to Photon, so clients with a different
    /// Version are not matched together.
    /// </summary>
    private const string VersionPrefix = "hideonline_v";

    
    public string Version { get; set; }

    /// <summary>
    /// These public fields back the offline branches of the matching properties. They are hidden
    /// from the inspector but can be set by code.
    /// </summary>
    [HideInInspector]
    public int playerTotal;
    [HideInInspector]
    public Room inRoom;
    [HideInInspector]
    public PhotonPlayer localPlayer;
    [HideInInspector]
    public List<RoomInfo> lobbyRooms = new List<RoomInfo>();
    [HideInInspector]
    public List<PhotonPlayer> playersInRoom = new List<PhotonPlayer>();
    

    public bool InsideLobby { get { return PhotonNetwork.offlineMode || PhotonNetwork.insideLobby; } }

    public int PlayerTotal { get { return PhotonNetwork.offlineMode ? playerTotal : PhotonNetwork.countOfPlayersInRooms; } }

    public RoomInfo[] LobbyRooms { get { return PhotonNetwork.offlineMode ? lobbyRooms.ToArray() : PhotonNetwork.GetRoomList(); } }

    public bool InsideRoom { get { return PhotonNetwork.offlineMode || PhotonNetwork.inRoom; } }

    public Room InRoom { get { return PhotonNetwork.offlineMode ? inRoom : PhotonNetwork.room; } }

    public PhotonPlayer LocalPlayer { get { return PhotonNetwork.offlineMode ? localPlayer : PhotonNetwork.player; } }

    public PhotonPlayer[] PlayersInRoom { get { return PhotonNetwork.offlineMode ? playersInRoom.ToArray() : PhotonNetwork.playerList; } }


    public event Action LeftRoom;
    public event Action<DisconnectCause> ConnectionFail;

    private void Awake()
    {
        // offlineMode is checked here only once, at Awake, so it must already be set when this
        // component wakes for the generated data to exist.
        if (PhotonNetwork.offlineMode)
        {
            // The offline local player has ID 1 and joins the Hunters team. Awake then generates
            // 50 spectators and 10 rooms.
            localPlayer = new PhotonPlayer(false, 1, "nickname");
            localPlayer.UserId = "1";
            localPlayer.Set(PlayerProps.Team, Team.Hunters);
            CreatePlayers(50, Team.Spectators);
            CreateRooms(10);
        }
    }

    private void Start()
    {

    }



    public void Connect()
    {
        Debug.Log("DebugMultiplayerService: Connect");

        // Connects only when online and fully disconnected, so repeated calls made while a
        // connection is in progress do nothing.
        if (!PhotonNetwork.offlineMode && PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            PhotonNetwork.ConnectUsingSettings(VersionPrefix + Version);
        }
    }

    public void Disconnect()
    {
        Debug.Log("DebugMultiplayerService: Disconnect");

        if (!PhotonNetwork.offlineMode)
        {
            PhotonNetwork.Disconnect();
        }
    }

    

    /// <summary>
    /// Photon finds its callbacks by method name, so these private handlers must keep their names.
    /// </summary>
    private void OnConnectedToPhoton()
    {
        if (Log.level >= Debug.Level.Info) { Debug.Log("Connected to Photon. Region: " + PhotonNetwork.networkingPeer.CloudRegion); }
    }



    public IMultiplayerService CreatePlayers(int count = 50, Team team = Team.Spectators)
    {
        // A count of zero or less keeps the previous list. The method returns this so calls can be
        // chained.
        if (count > 0) { playersInRoom = GeneratePlayers(count, team); }
        return this;
    }
    public IMultiplayerService CreateRooms(int count = 10)
    {
        lobbyRooms = GenerateRooms(count);
        return this;
    }

    private List<PhotonPlayer> GeneratePlayers(int count, Team team = Team.Spectators)
    {
        List<PhotonPlayer> players = new List<PhotonPlayer>();
        for(int i=0; i<count; i++)
        {
            // IDs range from 0 to int.MaxValue − 1 and can repeat.
            int ID = UnityEngine.Random.Range(0, int.MaxValue);
            PhotonPlayer player = new PhotonPlayer(false, ID, "Player"+ID);
            player.Set(PlayerProps.Team, team);
            players.Add(player);
        }
        return players;
    }

    private List<RoomInfo> GenerateRooms(int count)
    {
        List<RoomInfo> rooms = new List<RoomInfo>();
        for (int i = 0; i < count; i++)
        {
            int roomNumber = UnityEngine.Random.Range(100, 1000);

            Hashtable properties = new Hashtable();
            properties["NB"] = roomNumber;
            // "NB" holds the room number, and every generated room uses the first configured
            // level. Room names can repeat because the numbers are random between 100 and 999.
            properties[RoomProps.Level] = Game.My.RoomSettings.levels[0];

            RoomInfo room = new RoomInfo("room_"+roomNumber, properties);
            room.PlayerCount = UnityEngine.Random.Range(1, 11);
            room.MaxPlayers = 10;
            // About half the rooms are forced full at 10 players; the rest keep a random count
            // from 1 to 10.
            if (UnityEngine.Random.value <= 0.5f) { room.PlayerCount = room.MaxPlayers; }
            rooms.Add(room);
        }
        return rooms;
    }

    private void OnFailedToConnectToPhoton(DisconnectCause cause) { if (ConnectionFail != null) { ConnectionFail(cause); } }
    private void OnConnectionFail(DisconnectCause cause) { if (ConnectionFail != null) { ConnectionFail(cause); } }
    private void OnLeftRoom() { if (LeftRoom != null) { LeftRoom(); } }


    private IEnumerator ThrowErrorAfter(float delay, DisconnectCause cause)
    {
        yield return new WaitForSeconds(delay);
        if (ConnectionFail != null) { ConnectionFail(cause); }
    }
}
