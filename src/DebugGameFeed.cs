/*
 * Test harness for the GameFeed on the same object: each public method passes the inspector-set
 * names, team, damage type and highlight flag to the matching feed call, so feed entries can be
 * triggered by hand. Start logs an error so its activation stands out in the log.
 */
using UnityEngine;

public class DebugGameFeed : MonoBehaviour
{
    public Team team;
    public string player1;
    public string player2;
    public string assistant;
    public bool highlight;
    public DamageType damageType;

    private GameFeed gameFeed;

    private void Start()
    {
        Debug.LogError("Activated " + GetType() + "!");
        gameFeed = GetComponent<GameFeed>();
    }

    public void OnPlayerJoinToGame()
    {
        gameFeed.OnPlayerJoinToGame(player1, team, highlight);
    }

    public void OnPlayerLeftGame()
    {
        gameFeed.OnPlayerLeftGame(player1, team, highlight);
    }

    public void OnPlayerDied()
    {
        gameFeed.OnPlayerDied(player1, team, highlight);
    }

    public void OnPlayerRespawned()
    {
        gameFeed.OnPlayerRespawned(player1, team, highlight);
    }

    public void OnPropKilled()
    {
        gameFeed.OnPropKilled(player2, player1, damageType, highlight);
    }

    public void OnPropKilledWithAssistant()
    {
        gameFeed.OnPropKilled(player2, player1, assistant, damageType, highlight);
    }
}
