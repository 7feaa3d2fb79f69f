/*
 * Wraps Photon PUN for the rest of the game: its properties read live PhotonNetwork state, Connect
 * and Disconnect only act when the connection state calls for it, and PUN's callback methods,
 * found by name on this MonoBehaviour, are logged or turned into the LeftRoom and ConnectionFail
 * events.
 */
using ExitGames.Client.Photon;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerService : MonoBehaviour, IMultiplayerService
{
    private const string VersionPrefix = "hideonline_v";

    public event System.Action LeftRoom;
    public event System.Action<DisconnectCause> ConnectionFail;

    public string Version { get; set; }

    public bool InsideLobby {
        get { return PhotonNetwork.insideLobby; }
    }

    public int PlayerTotal {
        get { return PhotonNetwork.countOfPlayersInRooms; }
    }

    public RoomInfo[] LobbyRooms {
        get { return PhotonNetwork.GetRoomList(); }
    }

    public bool InsideRoom {
        get { return PhotonNetwork.inRoom; }
    }

    public Room InRoom {
        get { return PhotonNetwork.room; }
    }

    public PhotonPlayer LocalPlayer {
        get { return PhotonNetwork.player; }
    }

    public PhotonPlayer[] PlayersInRoom {
        get { return PhotonNetwork.playerList; }
    }

    private void Start()
    {
    }

    public void Connect()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
            // The Photon game version is the prefix plus Version, so Version "12" gives
            // "hideonline_v12"; PUN only matches clients with the same version.
            PhotonNetwork.ConnectUsingSettings(VersionPrefix + Version);
        }
    }

    public void Disconnect()
    {
        if (PhotonNetwork.connectionState != ConnectionState.Disconnected) {
            PhotonNetwork.Disconnect();
        }
    }

    private void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
        // Logged only at Info level or above.
        if (Log.level >= LogLevel.Info) {
            Debug.Log("Photon authentication success.");
        }
    }

    private void OnCustomAuthenticationFailed(string debugMessage)
    {
        if (Log.level >= LogLevel.Info) {
            Debug.Log("Photon authentication failed: " + debugMessage);
        }
    }

    private void OnConnectedToPhoton()
    {
        if (Log.level >= LogLevel.Info) {
            Debug.Log("Connected to Photon. Region: " + PhotonNetwork.networkingPeer.CloudRegion);
        }
    }

    private void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        // A failed first connection and a dropped connection both raise ConnectionFail with the
        // cause.
        if (ConnectionFail != null) {
            ConnectionFail(cause);
        }
    }

    private void OnConnectionFail(DisconnectCause cause)
    {
        if (ConnectionFail != null) {
            ConnectionFail(cause);
        }
    }

    /// <summary>
    /// Raised for every room exit, which GameWatcher uses to spot a room left right after a pause.
    /// </summary>
    private void OnLeftRoom()
    {
        if (LeftRoom != null) {
            LeftRoom();
        }
    }
}
