/*
 * Keeps the set of visible props the same on every client. For each round the master picks props
 * by chance and broadcasts them with a new session id. Each client applies a list once per session
 * id: it shows those props, hides the rest and keeps the inactive ones for spawning. Late joiners
 * and a new master get the current session resent. SetPropsToSync must run before any sync
 * arrives, because lookups and OnSyncProps use its arrays.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

#endregion

public class PropsSynchronizer : SceneObject<PropsSynchronizer> {
    private PhotonView photonView;
    private PropItem[] props;
    private Dictionary<int, PropItem> propsById;
    private List<PropItem> activeProps = new List<PropItem>();
    private List<PropItem> inactiveProps;
    /// <summary>
    /// Starts at 0 and names the applied prop layout; an incoming list with the same id is ignored.
    /// </summary>
    private int sessionId;

    #region Lifecycle Methods

    private void Awake() {
        photonView = GetComponent<PhotonView>();
    }

    private void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        if (PhotonNetwork.isMasterClient) {
            SyncPropsFor(newPlayer);
        }
    }

    private void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
        if (PhotonNetwork.isMasterClient) {
            SyncPropsForAll();
        }
    }

    #endregion

    #region Logic

    public void SetPropsToSync(PropItem[] props) {
        if (Log.level >= LogLevel.Info)
            UnityEngine.Debug.LogFormat("Set props to sync; count={0}", props.Length);
        this.props = props;
        propsById = new Dictionary<int, PropItem>(props.Length);
        foreach (PropItem p in props) {
            propsById[p.netId] = p;
        }
    }

    public List<PropItem> GetInactiveProps() {
        // Null until the first applied sync, and replaced by a new list on each one.
        return inactiveProps;
    }

    public PropItem FindPropById(int propId) {
        // The dictionary indexer throws KeyNotFoundException for an id that SetPropsToSync did not
        // register.
        return propsById[propId];
    }

    public void PrepareForNewRound() {
        if (Log.level >= LogLevel.Info)
            UnityEngine.Debug.Log("Prepare props for new round");
        int newSessionId = GetNextSessionId();
        int[] propIds = SelectActiveProps();
        photonView.RPC("OnSyncProps", PhotonTargets.All, newSessionId, propIds.ToArray());
    }

    private int GetNextSessionId() {
        int oldSessionId = sessionId;
        while (true) {
            // Draws until the value differs from the current id, so no client, this one included,
            // skips the new list as the same session.
            int newSessionId = Random.Range(int.MinValue, int.MaxValue);
            if (newSessionId != oldSessionId) {
                return newSessionId;
            }
        }
    }

    private int[] SelectActiveProps() {
        var props = new List<PropItem>(this.props);
        props.Shuffle();

        var propIds = new List<int>();

        foreach (PropItem p in props) {
            // Random.value lies in [0, 1], so a chance of 0.3 picks a prop about 30% of the time
            // and a chance of 1 always picks it.
            if (Random.value <= p.chanceToSpawn) {
                propIds.Add(p.netId);
            }
        }

        return propIds.ToArray();
    }

    private void SyncPropsForAll() {
        SyncProps(null);
    }

    private void SyncPropsFor(PhotonPlayer player) {
        SyncProps(player);
    }

    private void SyncProps(PhotonPlayer target = null) {
        var activePropsIds = activeProps.Select(p => p.netId).ToArray();
        // Resends the current session id, so clients already on it ignore the call and only new or
        // out-of-date clients apply it.
        object[] args = {sessionId, activePropsIds};
        if (target == null) {
            photonView.RPC("OnSyncProps", PhotonTargets.All, args);
        }
        else {
            photonView.RPC("OnSyncProps", target, args);
        }
    }

    [PunRPC]
    private void OnSyncProps(int forSessionId, int[] activePropsIds) {
        var sameSession = sessionId == forSessionId;
        if (sameSession)
            return;

        if (Log.level >= LogLevel.Info)
            UnityEngine.Debug.LogFormat("Synchronize props; total={0}; active={1}", props.Length,
                activePropsIds.Length);
        sessionId = forSessionId;

        foreach (PropItem p in props) {
            p.gameObject.SetActive(false);
        }

        activeProps = new List<PropItem>(activePropsIds.Length);

        for (var i = 0; i < activePropsIds.Length; i++) {
            PropItem p;
            // Unknown ids and repeated ids are skipped.
            if (!propsById.TryGetValue(activePropsIds[i], out p) || activeProps.Contains(p))
                continue;
            p.gameObject.SetActive(true);
            activeProps.Add(p);
        }

        // Every prop not shown this session forms the pool that PlayersSpawner draws prop spawns
        // from.
        inactiveProps = props.Except(activeProps).ToList();
    }

    #endregion
}
