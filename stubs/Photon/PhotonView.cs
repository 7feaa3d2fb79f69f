// Stand-in for the multiplayer service's networked object parts (PhotonView, PunRPC, PhotonMessageInfo, PhotonStream, PhotonTargets): RPCs run in process on the view's behaviours.
// The serialize stream (OnPhotonSerializeView) is never driven: with one local client there is no other copy to keep in step.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, MasterClient, AllViaServer }

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public PhotonMessageInfo(PhotonPlayer sender) { this.sender = sender; }
}

public class PhotonStream
{
    private readonly List<object> data = new List<object>();
    private int read;
    public bool isWriting { get; }
    public void SendNext(object obj) => data.Add(obj);
    public object ReceiveNext() => data[read++];
}

public class PhotonView : MonoBehaviour
{
    public int viewID { get; set; }
    public PhotonPlayer owner { get; internal set; }
    public object[] instantiationData { get; internal set; }
    public bool isMine => owner != null ? owner.IsLocal : (PhotonNetwork.isMasterClient || !PhotonNetwork.inRoom);

    private void Awake() { if (viewID == 0) viewID = ++PhotonNetwork.lastViewId; }
    private void OnDestroy() => PhotonNetwork.netViews.Remove(this);

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        // A master-client RPC from a client that is not the master is dropped, whereas PUN would
        // send it on to the master client.
        if (target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient) return;
        if (target == PhotonTargets.AllViaServer) Host.Later(() => Receive(methodName, PhotonNetwork.player, parameters));
        else Receive(methodName, PhotonNetwork.player, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        // An RPC aimed at a remote player is dropped here, whereas PUN delivers it to that player.
        if (targetPlayer != null && targetPlayer.IsLocal) Receive(methodName, PhotonNetwork.player, parameters);
    }

    internal void Receive(string method, PhotonPlayer sender, object[] args) =>
        PhotonNetwork.Incoming(() => { if (this != null) Execute(method, sender, args ?? new object[0]); });

    private void Execute(string method, PhotonPlayer sender, object[] args)
    {
        var info = new PhotonMessageInfo(sender);
        int found = 0;
        foreach (var behaviour in GetComponents<MonoBehaviour>())
            foreach (var m in Methods(behaviour, method))
            {
                if (!m.IsDefined(typeof(PunRPC), true)) continue;
                var call = Bind(m.GetParameters(), args, info);
                if (call == null) continue;
                m.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, call, null);
                found++;
                break;
            }
        if (found == 0)
            Debug.LogError("PhotonView " + viewID + " on '" + name + "' has no [PunRPC] method '" + method + "' taking " + args.Length + " matching argument(s).");
    }

    private static IEnumerable<MethodInfo> Methods(MonoBehaviour behaviour, string name)
    {
        for (var t = behaviour.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == name) yield return m;
    }

    private static object[] Bind(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
    {
        int n = ps.Length;
        bool withInfo = n > 0 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo);
        if ((withInfo ? n - 1 : n) != args.Length) return null;
        var call = new object[n];
        for (int i = 0; i < args.Length; i++)
        {
            var t = ps[i].ParameterType;
            if (args[i] == null ? t.IsValueType && Nullable.GetUnderlyingType(t) == null : !t.IsInstanceOfType(args[i])) return null;
            call[i] = args[i];
        }
        if (withInfo) call[n - 1] = info;
        return call;
    }
}
