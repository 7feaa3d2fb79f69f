// The multiplayer stand-in's own host/test API (not part of the service): remote players, remote RPCs, lobby rooms, connection failures.
using System;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonHost
{
    public static PhotonPlayer AddRemotePlayer(string nickName, Hashtable props = null)
    {
        var room = PhotonNetwork.room ?? throw new InvalidOperationException("AddRemotePlayer: the local client is not in a room");
        var player = new PhotonPlayer(false, 0, nickName) { UserId = Guid.NewGuid().ToString("N") };
        player.CustomProperties.Merge(props);
        room.Join(player);
        PhotonNetwork.Incoming(() => Host.Broadcast("OnPhotonPlayerConnected", player));
        return player;
    }

    public static void RemoveRemotePlayer(PhotonPlayer player)
    {
        var room = PhotonNetwork.room;
        if (room == null || player.IsLocal || !room.players.Remove(player)) return;
        PhotonNetwork.DestroyPlayerObjects(player);
        bool wasMaster = room.master == player;
        if (wasMaster) room.master = room.players[0];
        PhotonNetwork.Incoming(() =>
        {
            Host.Broadcast("OnPhotonPlayerDisconnected", player);
            if (wasMaster) Host.Broadcast("OnMasterClientSwitched", room.master);
        });
    }

    public static void DeliverRpc(PhotonView view, string method, PhotonPlayer sender, params object[] args) => view.Receive(method, sender, args);

    public static GameObject InstantiateAs(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data = null) =>
        PhotonNetwork.Spawn(owner, prefabName, position, rotation, data);

    public static RoomInfo AddLobbyRoom(string name, int playerCount, int maxPlayers, Hashtable props = null)
    {
        var info = new RoomInfo(name, props) { PlayerCount = playerCount, MaxPlayers = maxPlayers };
        PhotonNetwork.rooms.Add(info);
        return info;
    }

    public static void BreakConnection(DisconnectCause cause)
    {
        if (PhotonNetwork.state == ConnectionState.Disconnected) return;
        PhotonNetwork.Drop();
        Host.Broadcast("OnConnectionFail", cause);
        Host.Broadcast("OnDisconnectedFromPhoton");
    }

    public static void Reset()
    {
        PhotonNetwork.Reset();
    }
}
