using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ExitGames.Client.Photon;
using PlayFab;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The typed lines of the host: wait, key, axis, click, slide, screen, join, leave, backend, drag, quit.
public static class Commands {
    // Runs one line; false once the line is "quit".
    public static bool Run(string line) {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        if (words.Count == 0) return true;
        var command = words[0];
        words.RemoveAt(0);
        try {
            switch (command) {
                case "wait": Host.RunSeconds(Number(words[0])); break;
                case "key":
                    var held = Last(words);
                    Hold(Key(string.Join(" ", words)), held);
                    break;
                case "axis":
                    var second = Last(words);
                    var first = Last(words);
                    var value = first ?? second ?? throw new FormatException("no value");
                    var axis = string.Join(" ", words);
                    Hold(down => Host.SetAxis(axis, down ? value : 0f), first.HasValue ? second : null);
                    break;
                case "click":
                    Click(string.Join(" ", words));
                    Host.RunFrames(1);
                    break;
                case "slide":
                    var slid = Last(words) ?? throw new FormatException("no value");
                    Find(string.Join(" ", words), o => o.GetComponent<Slider>() != null).GetComponent<Slider>().value = slid;
                    Host.RunFrames(1);
                    break;
                case "drag":
                    var dx = Last(words) ?? throw new FormatException("no DX");
                    Drag(Find(string.Join(" ", words), o => o.GetComponent<IDragHandler>() != null), dx);
                    break;
                case "screen": Console.Write(Screen()); break;
                case "join": Join(string.Join(" ", words)); break;
                case "leave": Leave(string.Join(" ", words)); break;
                case "backend":
                    if (words.Count != 1 || words[0] != "down" && words[0] != "up") throw new FormatException("down or up");
                    PlayFabStandIn.FailEveryCall = words[0] == "down";
                    break;
                case "quit": return false;
                default: throw new FormatException("unknown command");
            }
        }
        catch (Exception e) {
            Console.WriteLine("Skipped '" + line + "': " + e.Message);
        }
        return true;
    }

    // The active UI, one line per Text, Image, Toggle, Slider and Button, with object paths.
    public static string Screen() {
        var text = new StringBuilder();
        foreach (var t in Active()) {
            var path = Path(t);
            foreach (var c in t.GetComponents<Component>()) {
                if (c is Text label) text.AppendLine(path + " \"" + label.text.Replace("\n", "\\n") + "\"");
                else if (c is Image image) text.AppendLine(path + " bar " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
                else if (c is Toggle toggle) text.AppendLine(path + " toggle " + (toggle.isOn ? "on" : "off") + Locked(toggle));
                else if (c is Slider slider) text.AppendLine(path + " slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture) + Locked(slider));
                else if (c is Button button) text.AppendLine(path + " button" + Locked(button));
            }
        }
        return text.ToString();
    }

    static void Hold(Action<bool> set, float? seconds) {
        set(true);
        if (seconds == 0) return; // held until a later line releases it
        if (seconds.HasValue) Host.RunSeconds(seconds.Value);
        else Host.RunFrames(1);
        set(false);
    }

    // Takes a number off the end of a name that keeps at least one word (names may hold spaces: "Mouse X").
    static float? Last(List<string> words) {
        if (words.Count < 2 || !float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return null;
        words.RemoveAt(words.Count - 1);
        return value;
    }

    static Action<bool> Key(string name) {
        if (name.StartsWith("Mouse") && int.TryParse(name.Substring(5), out var button)) return down => Host.SetMouseButton(button, down);
        if (Enum.TryParse<KeyCode>(name, out var key) && !char.IsDigit(name[0])) return down => Host.SetKey(key, down);
        throw new FormatException("no key " + name);
    }

    // As a pointer click: Button, Toggle and the other click handlers of the object.
    static void Click(string name) {
        var target = Find(name, o => o.GetComponent<IPointerClickHandler>() != null);
        var selectable = target.GetComponent<Selectable>();
        if (selectable != null && !selectable.interactable) throw new ArgumentException("locked");
        foreach (var handler in target.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(new PointerEventData(EventSystem.current));
    }

    // As a pointer drag: DX pixels this frame, the end the next.
    static void Drag(GameObject target, float dx) {
        foreach (var handler in target.GetComponents<IDragHandler>()) handler.OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(dx, 0) });
        Host.RunFrames(1);
        foreach (var handler in target.GetComponents<IEndDragHandler>()) handler.OnEndDrag(new PointerEventData(EventSystem.current));
        Host.RunFrames(1);
    }

    // A remote player dressed like the local one joins the room, then asks the master to join the game as the client does.
    static void Join(string name) {
        var props = new Hashtable();
        foreach (var key in new[] { "AV", "SK", "PS", "WN" }) props[key] = PhotonNetwork.player.CustomProperties[key];
        var player = PhotonHost.AddRemotePlayer(name, props);
        var master = UnityEngine.Object.FindObjectOfType<RoomMaster>();
        if (master == null) throw new ArgumentException("no room master");
        PhotonHost.DeliverRpc(master.GetComponent<PhotonView>(), "OnRequestJoinToGame", player, player);
    }

    static void Leave(string name) {
        var player = PhotonNetwork.playerList.FirstOrDefault(p => !p.IsLocal && p.NickName == name);
        if (player == null) throw new ArgumentException("no remote player '" + name + "'");
        PhotonHost.RemoveRemotePlayer(player);
    }

    // The first active object whose path is the name or ends with "/name".
    static GameObject Find(string name, Func<GameObject, bool> fits) {
        var found = Active().FirstOrDefault(t => (t.name == name || Path(t).EndsWith("/" + name)) && fits(t.gameObject));
        if (found == null) throw new ArgumentException("no active object '" + name + "' for that");
        return found.gameObject;
    }

    // Active objects, depth first from the roots; a hidden canvas group (alpha 0) hides what is under it.
    static Transform[] Active() {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(Tree).ToArray();
    }

    static IEnumerable<Transform> Tree(Transform t) {
        if (!t.gameObject.activeInHierarchy || t.GetComponent<CanvasGroup>()?.alpha == 0) yield break;
        yield return t;
        for (int i = 0; i < t.childCount; i++)
            foreach (var child in Tree(t.GetChild(i))) yield return child;
    }

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    static string Locked(Selectable s) => s.interactable ? "" : " (locked)";

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
