/*
 * Test harness that drives the Scoreboard on the same object with fake PhotonPlayers: players can
 * be added to either team, and random ones removed, rescored or killed, with each change written
 * to the player's properties before the scoreboard is told. addedPlayers is the only record of
 * fake players, so every random pick comes from it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DebugScoreboard : MonoBehaviour
{
    private Scoreboard scoreboard;
    private List<PhotonPlayer> addedPlayers = new List<PhotonPlayer>();

    private void Start()
    {
        Debug.LogError("Activated " + GetType() + "!");
        scoreboard = GetComponent<Scoreboard>();
        scoreboard.OnGameStarted();
    }

    public void OnAddPlayerToProps()
    {
        var player = CreateRandomPlayer(Team.Props);
        addedPlayers.Add(player);
        scoreboard.OnPlayerJoinToGame(player);
    }

    public void OnAddPlayerToHunters()
    {
        var player = CreateRandomPlayer(Team.Hunters);
        addedPlayers.Add(player);
        scoreboard.OnPlayerJoinToGame(player);
    }

    public void OnRandomPlayerLeftGame()
    {
        if (addedPlayers.Count == 0) {
            return;
        }

        // The early return above matters here, since Random.Range(0, 0) would yield index 0 of an
        // empty list.
        var player = addedPlayers[Random.Range(0, addedPlayers.Count)];
        addedPlayers.Remove(player);
        scoreboard.OnPlayerLeftGame(player);
    }

    public void OnRandomPlayerChangeScore()
    {
        if (addedPlayers.Count == 0) {
            return;
        }

        var player = addedPlayers[Random.Range(0, addedPlayers.Count)];
        var score = Random.Range(0, 10000);
        player.Set("SC", score);

        scoreboard.OnPlayerScoreChanged(player, score);
    }

    public void OnRandomPlayerMarkAsDead()
    {
        // Players whose IsAlive property is missing count as dead.
        var alivePlayers = addedPlayers.Where(p => p.Get(PlayerProps.IsAlive, false)).ToList();
        if (alivePlayers.Count == 0) {
            return;
        }

        var player = alivePlayers[Random.Range(0, alivePlayers.Count)];
        player.Set(PlayerProps.IsAlive, false);

        scoreboard.OnPlayerDied(player);
    }

    public void OnRoundStarted()
    {
        foreach (var player in addedPlayers) {
            player.Set(PlayerProps.IsAlive, true);
        }

        scoreboard.OnRoundBegin();
    }

    private PhotonPlayer CreateRandomPlayer(Team team = Team.Spectators)
    {
        // Ids are random in 0 to int.MaxValue - 1 and also become the UserId and the "Player-<id>"
        // name.
        var playerId = Random.Range(0, int.MaxValue);
        var playerName = "Player-" + playerId;
        var player = new PhotonPlayer(false, playerId, playerName);
        player.UserId = playerId.ToString();
        player.Set(PlayerProps.IsAlive, true);
        // Starting score is 0 to 9999 under the same "SC" key that score changes write.
        player.Set("SC", Random.Range(0, 10000));
        player.Set(PlayerProps.Team, team);

        return player;
    }
}
