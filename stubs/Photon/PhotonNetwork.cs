// Stand-in for the realtime multiplayer service's client (PhotonNetwork): plain in-process, one local client; callbacks come on later frames by engine broadcast.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Object = UnityEngine.Object;

public enum ConnectionState { Disconnected, Connecting, Connected }
public enum DisconnectCause { ClientTimeout, MaxCcuReached }


public class ServerSettings { public string AppID = "local-app"; }

public class NetworkingPeer { public string CloudRegion = "local"; }

public static class PhotonNetwork
{
    public static readonly ServerSettings PhotonServerSettings = new ServerSettings();
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
    public static AuthenticationValues AuthValues;
    public static bool offlineMode;

    internal static ConnectionState state;
    internal static int epoch, lastViewId;
    internal static readonly List<RoomInfo> rooms = new List<RoomInfo>();
    internal static readonly List<PhotonView> netViews = new List<PhotonView>();
    private static readonly Queue<Action> queue = new Queue<Action>();
    private static bool queueRunning = true;

    public static ConnectionState connectionState => offlineMode ? ConnectionState.Connected : state;
    public static bool connected => offlineMode || state == ConnectionState.Connected;
    public static bool insideLobby { get; internal set; }
    public static Room room { get; internal set; }
    public static bool inRoom => room != null;
    public static PhotonPlayer player { get; internal set; } = new PhotonPlayer(true, -1, "");
    public static bool isMasterClient => offlineMode || player.IsMasterClient;
    public static PhotonPlayer[] playerList => room == null ? new PhotonPlayer[0] : room.players.ToArray();
    public static int countOfPlayersInRooms => rooms.Sum(r => r.PlayerCount);
    /// <summary>
    /// Local frame time is used here, whereas PUN's PhotonNetwork.time is the server's clock,
    /// shared by every client in the room.
    /// </summary>
    public static double time => Time.time;
    public static RoomInfo[] GetRoomList() => insideLobby ? rooms.ToArray() : new RoomInfo[0];
    /// <summary>
    /// Does nothing, whereas PUN sends its queued outgoing commands at once.
    /// </summary>
    public static void SendOutgoingCommands() { }

    public static bool isMessageQueueRunning
    {
        get => queueRunning;
        set { queueRunning = value; while (queueRunning && queue.Count > 0) queue.Dequeue()(); }
    }

    internal static void Incoming(Action message)
    {
        if (queueRunning) message(); else queue.Enqueue(message);
    }

    /// <summary>
    /// The gameVersion argument is ignored, whereas PUN keeps clients with different game versions
    /// apart.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (offlineMode || state != ConnectionState.Disconnected) return false;
        state = ConnectionState.Connecting;
        int e = epoch;
        Host.Later(() =>
        {
            if (e != epoch) return;
            state = ConnectionState.Connected;
            var auth = AuthValues;
            string token = null, userName = null;
            auth?.parameters.TryGetValue("token", out token);
            auth?.parameters.TryGetValue("username", out userName);
            string id = auth?.UserId ?? userName;
            player.UserId = id != null && id.Length >= 8 ? id : Guid.NewGuid().ToString("N");
            Host.Broadcast("OnConnectedToPhoton");
            if (auth != null && auth.AuthType == CustomAuthenticationType.Custom)
            {
                if (string.IsNullOrEmpty(token))
                {
                    state = ConnectionState.Disconnected;
                    Host.Broadcast("OnCustomAuthenticationFailed", "Custom authentication failed: empty token");
                    Host.Broadcast("OnDisconnectedFromPhoton");
                    return;
                }
                Host.Broadcast("OnCustomAuthenticationResponse", new Dictionary<string, object> { { "UserId", player.UserId } });
            }
            Host.Later(() =>
            {
                if (e != epoch || state != ConnectionState.Connected) return;
                insideLobby = true;
                Host.Broadcast("OnJoinedLobby");
            });
        });
        return true;
    }

    public static void Disconnect()
    {
        if (state == ConnectionState.Disconnected) return;
        bool wasInRoom = Drop();
        Host.Later(() =>
        {
            if (wasInRoom) Host.Broadcast("OnLeftRoom");
            Host.Broadcast("OnDisconnectedFromPhoton");
        });
    }

    internal static bool Drop()
    {
        epoch++;
        state = ConnectionState.Disconnected;
        insideLobby = false;
        queue.Clear();
        if (room == null) return false;
        foreach (var view in netViews.ToArray()) DestroyObject(view);
        room.players.Remove(player);
        if (room.players.Count == 0) rooms.Remove(room);
        else if (room.master == player) room.master = room.players[0];
        player.ID = -1;
        room = null;
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (offlineMode || state != ConnectionState.Connected || room != null)
        {
            Debug.LogError("JoinOrCreateRoom failed: not connected to the master server, or already in a room.");
            return false;
        }
        int e = epoch;
        Host.Later(() =>
        {
            if (e != epoch) return;
            var info = rooms.Find(r => r.Name == roomName);
            if (info != null && info.MaxPlayers > 0 && info.PlayerCount >= info.MaxPlayers)
            {
                // A full room is only logged, whereas PUN also reports the failed join through its
                // OnPhotonJoinRoomFailed callback.
                Debug.LogError("JoinOrCreateRoom '" + roomName + "' failed (32765): Game full");
                return;
            }
            var joined = info as Room;
            if (joined == null)
            {
                joined = info == null
                    ? new Room(roomName, roomOptions?.CustomRoomProperties, roomOptions?.MaxPlayers ?? 0)
                    : new Room(roomName, info.CustomProperties, info.MaxPlayers);
                rooms.Remove(info);
                rooms.Add(joined);
            }
            insideLobby = false;
            room = joined;
            joined.Join(player);
            Host.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    /// <summary>
    /// The group argument is ignored, whereas PUN sends the object's updates in that interest
    /// group.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null) =>
        Spawn(player, prefabName, position, rotation, data);

    internal static GameObject Spawn(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data)
    {
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab '" + prefabName + "' in Resources.");
            return null;
        }
        var clone = Object.Instantiate(prefab, position, rotation) as GameObject;
        foreach (var view in clone.GetComponentsInChildren<PhotonView>(true))
        {
            if (view.viewID == 0) view.viewID = ++lastViewId;
            view.owner = owner;
            view.instantiationData = data;
            netViews.Add(view);
        }
        Host.SendMessageToObject(clone, "OnPhotonInstantiate", new PhotonMessageInfo(owner));
        return clone;
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView != null) Destroy(targetView.gameObject);
    }

    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        var view = targetGo.GetComponent<PhotonView>();
        if (!offlineMode && view != null && !view.isMine && !isMasterClient)
        {
            Debug.LogError("PhotonNetwork.Destroy: '" + targetGo.name + "' is not yours and you are not the master client.");
            return;
        }
        foreach (var v in targetGo.GetComponentsInChildren<PhotonView>(true)) netViews.Remove(v);
        Object.Destroy(targetGo);
    }

    public static void DestroyPlayerObjects(PhotonPlayer targetPlayer)
    {
        foreach (var view in netViews.Where(v => v.owner == targetPlayer).ToArray()) DestroyObject(view);
    }

    private static void DestroyObject(PhotonView view)
    {
        netViews.Remove(view);
        if (view != null) Object.Destroy(view.gameObject);
    }

    internal static void Reset()
    {
        Drop();
        rooms.Clear();
        netViews.Clear();
        queueRunning = true;
        offlineMode = false;
        AuthValues = null;
        lastViewId = 0;
        player = new PhotonPlayer(true, -1, "");
    }
}
