/*
 * Test harness that gives the PlaysLobbyPage on the same object a DebugMultiplayerService with 10
 * fake rooms, and regenerates rooms on demand.
 */
using UnityEngine;

public class DebugPlaysLobbyPage : MonoBehaviour
{
    public bool empty;

    private DebugMultiplayerService multiplayer;

    public void Awake()
    {
        Debug.LogError("Activated " + GetType() + "!");
        multiplayer = gameObject.AddComponent<DebugMultiplayerService>();
        multiplayer.CreateRooms(10);
        var lobbyPage = GetComponent<PlaysLobbyPage>();
        lobbyPage.Multiplayer = multiplayer;
    }

    public void OnGenerateRooms()
    {
        if (empty) {
            multiplayer.CreateRooms(0);
        } else {
            // Integer Random.Range excludes the top, so 6 to 49 rooms.
            multiplayer.CreateRooms(Random.Range(6, 50));
        }
    }
}
