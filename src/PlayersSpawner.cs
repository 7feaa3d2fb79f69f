/*
 * Places players at round start and on respawn: hunters get a level spawn point, props get a
 * currently inactive prop item. In both cases the player is marked alive and a targeted RPC makes
 * that client's IRoomHandler do the spawn. PrepareSpawner builds shuffled copies of both lists and
 * must run before RespawnPlayer; it runs in SpawnPlayersAtStart and on the client that becomes
 * master.
 */
#region

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

public class PlayersSpawner : MonoBehaviour {
    [SerializeField]
    private LayerMask propPlayerLayer;

    private PhotonView photonView;
    private PropsSynchronizer propsSynchronizer;
    private IRoomHandler roomHandler;
    private List<Transform> spawnPoints;
    private List<PropItem> propsItemsToSpawn;

    [SerializeField]
    private float spawnSphereRadius = 0.25f;

    #region Lifecycle Methods

    private void Start() {
        photonView = GetComponent<PhotonView>();
        propsSynchronizer = GetComponent<PropsSynchronizer>();
        roomHandler = GetComponent<IRoomHandler>();
    }

    /// <summary>
    /// The new master rebuilds its lists, so its respawns use the current level and prop state.
    /// </summary>
    private void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
        if (PhotonNetwork.isMasterClient)
            PrepareSpawner();
    }

    #endregion

    #region Logic

    public void SpawnPlayersAtStart() {
        PrepareSpawner();
        var spawnHunter = 0;
        var spawnProp = 0;

        foreach (PhotonPlayer player in PhotonNetwork.playerList) {
            Team team = player.Get<Team>(PlayerProps.Team, Team.Spectators);

            if (team == Team.Hunters) {
                // Indexes walk the shuffled lists in order; more hunters than spawn points, or
                // more props than inactive items, runs past the end of the list.
                Transform sp = spawnPoints[spawnHunter++];
                var rotation = sp.eulerAngles.y;
                SpawnHunter(player, sp.position, rotation);
            }
            else if (team == Team.Props) {
                PropItem propItem = propsItemsToSpawn[spawnProp++];
                SpawnProp(player, propItem.netId);
            }
        }
    }

    public void RespawnPlayer(PhotonPlayer player) {
        Team team = player.Get<Team>(PlayerProps.Team, Team.Spectators);

        if (team == Team.Hunters) {
            Transform sp = FindSpawnPoint();
            var rotation = sp.eulerAngles.y;
            SpawnHunter(player, sp.position, rotation);
        }
        else if (team == Team.Props) {
            PropItem propItem = FindPropItemToSpawn();
            SpawnProp(player, propItem.netId);
        }
    }

    private void SpawnHunter(PhotonPlayer player, Vector3 position, float rotation) {
        player.Set(PlayerProps.IsAlive, true);
        // Targeting just this player means only that client runs OnSpawnHunter and its room
        // handler.
        photonView.RPC("OnSpawnHunter", player, position, rotation);
    }

    [PunRPC]
    private void OnSpawnHunter(Vector3 position, float rotation) {
        roomHandler.OnSpawnHunter(position, rotation);
    }

    private void SpawnProp(PhotonPlayer player, int propItemId) {
        player.Set(PlayerProps.IsAlive, true);
        photonView.RPC("OnSpawnProp", player, propItemId);
    }

    [PunRPC]
    private void OnSpawnProp(int propItemId) {
        roomHandler.OnSpawnProp(propItemId);
    }

    private void PrepareSpawner() {
        spawnPoints = new List<Transform>(Level.Current.SpawnPoints);
        spawnPoints.Shuffle();

        // Copies the synchronizer's inactive list, so shuffling here does not reorder it.
        propsItemsToSpawn = new List<PropItem>(propsSynchronizer.GetInactiveProps());
        propsItemsToSpawn.Shuffle();
    }

    private Transform FindSpawnPoint() {
        return spawnPoints.Random();
    }

    private PropItem FindPropItemToSpawn() {
        propsItemsToSpawn.Shuffle();

        foreach (PropItem p in propsItemsToSpawn) {
            Vector3 pos = p.transform.position;
            // Raising the sphere by its radius puts its bottom at the prop's position, so it
            // checks the space the prop occupies.
            pos.y += spawnSphereRadius;
            Collider[] hits = Physics.OverlapSphere(pos, spawnSphereRadius, propPlayerLayer);
            var isOccupied = hits.Length > 0;

            if (!isOccupied) {
                return p;
            }
        }

        // If every item is occupied, a random one is used anyway.
        return propsItemsToSpawn.Random();
    }

    #endregion
}
