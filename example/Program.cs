using System;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host: does the engine's part (scenes, frame loop, input) and reads typed lines until the input ends.
public static class Program {
    public static void Main(string[] args) {
        var scene = "Loader";
        var debugServices = false;
        Host.IsDebugBuild = true;
        for (int i = 0; i < args.Length; i++) {
            if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
            else if (args[i] == "--debug-services") debugServices = true;
            else if (args[i] == "--release") Host.IsDebugBuild = false;
            else Console.WriteLine("Unknown option: " + args[i]);
        }

        Register(debugServices);
        // Other players' rooms on the multiplayer server, for the lobby's list.
        var settings = new RoomSettings();
        for (int i = 1; i <= 3; i++)
            PhotonHost.AddLobbyRoom("Room " + i, 3 * i, settings.maxPlayers, new Hashtable { { "NB", 100 + i }, { RoomProps.Level, settings.levels[i % settings.levels.Length] } });
        SceneManager.LoadScene(scene);
        Host.RunFrames(1);
        string line;
        while ((line = Console.ReadLine()) != null && Commands.Run(line)) { }
    }

    // What the engine would load: every scene and prefab by name.
    public static void Register(bool debugServices) {
        RoomScene.Register(); // the prefabs first: the Game object's debug player wears them
        Host.RegisterScene("Loader", () => LoaderScene.Create(debugServices));
        Host.RegisterScene("Lobby", LobbyScene.Create);
        Host.RegisterScene("DebugScreens", DebugScreens.Create);
        Host.RegisterResource("Game", Host.BuildPrefab(() => LoaderScene.Services(debugServices)));
    }
}
