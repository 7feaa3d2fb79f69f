using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GameAnalyticsSDK;
using PlayFab;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test starts from reset stand-ins and fails on an exception the engine only logged.
public abstract class TestWorld : IDisposable {
    // The prefs stand-in's file for this run, gone when the run ends.
    [ModuleInitializer]
    internal static void Init() {
        var prefs = Path.Combine(Path.GetTempPath(), "tests-prefs-" + Environment.ProcessId + ".json");
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", prefs);
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(prefs);
    }

    protected readonly List<string> Logs = new List<string>(), Errors = new List<string>(), Exceptions = new List<string>();

    protected TestWorld() {
        PhotonHost.Reset();
        Host.Reset();
        Host.Reset(); // what OnDestroy handlers made during the first reset goes too
        PlayFabStandIn.Reset();
        PurchasingStandIn.Paid = false;
        GameAnalytics.Events.Clear();
        Host.IsDebugBuild = true;
        PlayersInGame.All.Clear(); PlayersInGame.Hunters.Clear(); PlayersInGame.Props.Clear(); PlayersInGame.PlayerById.Clear();
        Locale.SwitchLanguage(SystemLanguage.English);
        LocalPrefs.Default.SelectedLanguage = SystemLanguage.English;
        Application.logMessageReceived += (message, stack, type) => {
            Logs.Add(message);
            if (type == LogType.Exception) Exceptions.Add(message + "\n" + stack);
            else if (type == LogType.Error) Errors.Add(message);
        };
    }

    public virtual void Dispose() => Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions));

    // The host's scenes and prefabs; the scene loaded and started.
    protected static void Start(string scene, bool debugServices = false) {
        Program.Register(debugServices);
        SceneManager.LoadScene(scene);
        Host.RunFrames(1);
    }

    protected static bool RunUntil(Func<bool> done, float seconds = 10f) {
        for (int i = 0; i < seconds / Host.FrameTime && !done(); i++) Host.RunFrames(1);
        return done();
    }

    // Runs one async service step to its answer.
    protected static bool Call(Action<Action<bool>> step) {
        bool? result = null;
        step(ok => result = ok);
        Assert.True(RunUntil(() => result.HasValue), "no answer");
        return result.Value;
    }

    protected static void StartInLobby(bool debugServices = false) {
        Start("Loader", debugServices);
        Assert.True(RunUntil(() => Find<LobbyStarter>() != null && Game.My.Multiplayer.InsideLobby), "no lobby");
    }

    protected static void AssertPopup(string messageId) {
        Assert.True(RunUntil(() => Find<ErrorPopup>() != null), "no popup");
        Assert.Equal(Locale.GetString(messageId), Find<ErrorPopup>().GetComponentsInChildren<Text>().First(t => t.name == "Message").text);
    }

    // The host's room in a debug build with the debug services, as the host runs it: connects, joins the test room,
    // loads the level, and the local player joins the game.
    protected static void StartInRoom(Action<RoomSettings> settings = null) {
        Program.Register(true);
        settings?.Invoke(Game.My.RoomSettings);
        SceneManager.LoadScene("Room");
        Assert.True(RunUntil(() => Find<RoomClient>() != null && TeamOf(PhotonNetwork.player) != Team.Spectators), "not playing in the room");
    }

    protected static void Press(KeyCode key) {
        Host.SetKey(key, true);
        Host.RunFrames(1);
        Host.SetKey(key, false);
    }

    // Puts a player 2.5 m from an active level item that fits, on a side with nothing between, its camera looking at
    // the item's middle.
    protected static PropItem Face(Component player, GameCamera camera, Func<PropItem, bool> fits) {
        var active = Find<Level>().Props.Where(p => p.gameObject.activeInHierarchy).ToArray();
        var (item, yaw) = active.Where(fits).SelectMany(p => new[] { 0, 90, 180, 270 }.Select(y => (p, y)))
            .First(c => !active.Any(o => o != c.p && Vector3.Distance(o.transform.position, c.p.transform.position - Quaternion.Euler(0, c.y, 0) * Vector3.forward * 1.25f) < 2));
        var toItem = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
        player.GetComponent<CharacterController>().enabled = false;
        player.transform.position = item.transform.position - toItem * 2.5f;
        (camera.Rotation, camera.Tilt) = (yaw, 0);
        Host.RunFrames(1);
        var (eye, target) = (camera.transform.position, item.GetComponent<Collider>().bounds.center);
        camera.Tilt = Mathf.Atan2(eye.y - target.y, Vector3.Dot(target - eye, toItem)) * Mathf.Rad2Deg;
        Host.RunFrames(2);
        return item;
    }

    protected static Team TeamOf(PhotonPlayer player) => player.Get(PlayerProps.Team, Team.Spectators);

    protected static RoomState State => PhotonNetwork.room.Get(RoomProps.RoomState, RoomState.Idle);

    protected static void WaitFor(RoomState state, float seconds = 30f) => Assert.True(RunUntil(() => State == state, seconds), "no " + state);

    // Remote players join the first round; it ends and the next one runs, with the teams swapped.
    protected static void JoinForTheNextRound(params string[] names) {
        foreach (var name in names) Do("join " + name);
        WaitFor(RoomState.RoundEnd);
        WaitFor(RoomState.RoundRun);
    }

    protected static PhotonPlayer Remote(string name) => PhotonNetwork.playerList.First(p => p.NickName == name);

    protected static Room JoinRoom(int maxPlayers = 10, ExitGames.Client.Photon.Hashtable props = null) {
        PhotonNetwork.ConnectUsingSettings("test");
        Host.RunFrames(3);
        PhotonNetwork.JoinOrCreateRoom("Room", new RoomOptions { MaxPlayers = (byte)maxPlayers, CustomRoomProperties = props }, TypedLobby.Default);
        Host.RunFrames(1);
        return PhotonNetwork.room;
    }

    protected static T Find<T>(string name = null) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => name == null || c.name == name);

    // The active text at that object path (or path ending).
    protected static string Text(string path) => Obj(path)?.GetComponent<Text>()?.text;

    protected static GameObject Obj(string path) => UnityEngine.Object.FindObjectsOfType<Transform>()
        .FirstOrDefault(t => t.gameObject.activeInHierarchy && ("/" + PathOf(t)).EndsWith("/" + path))?.gameObject;

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    // A host line (click, join, wait ...) that must run.
    protected static void Do(string line) {
        var was = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { Commands.Run(line); } finally { Console.SetOut(was); }
        Assert.DoesNotContain("Skipped '", output.ToString());
    }
}
