/*
 * Helpers used across the game: typed reads and single-key writes of Photon custom properties for
 * players and rooms, a random shuffle and random pick for lists, color-to-hex and layer-mask
 * checks, toggle helpers, and casts from game enums to their analytics twins. Both Get methods
 * share ConvertTo, so players and rooms read values the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonPlayerExtensions
{
    public static T Get<T>(this PhotonPlayer player, string key, T defaultValue = default(T))
    {
        return ConvertTo(player.CustomProperties[key], defaultValue);
    }

    public static void Set(this PhotonPlayer player, string key, object value)
    {
        // Only the one key is sent; other keys already on the player are not part of this update.
        var props = new Hashtable();
        props[key] = value;
        player.SetCustomProperties(props);
    }

    // Stored values keep the type they were set with (enums boxed as themselves); numbers and enums convert.
    internal static T ConvertTo<T>(object value, T defaultValue)
    {
        if (value == null) { return defaultValue; }
        if (value is T) { return (T)value; }
        // An int 2 read as Team goes through Enum.ToObject and gives Team.Props; a long 5 read as
        // int goes through Convert.ChangeType and gives 5.
        if (typeof(T).IsEnum) { return (T)Enum.ToObject(typeof(T), value); }
        return (T)Convert.ChangeType(value, typeof(T));
    }
}

public static class RoomExtensions
{
    public static T Get<T>(this RoomInfo room, string key, T defaultValue = default(T))
    {
        return PhotonPlayerExtensions.ConvertTo(room.CustomProperties[key], defaultValue);
    }

    public static void Set(this Room room, string key, object value)
    {
        var props = new Hashtable();
        props[key] = value;
        room.SetCustomProperties(props);
    }
}

public static class ListExtensions
{
    public static void Shuffle<T>(this IList<T> list)
    {
        // Fisher–Yates: the exclusive upper bound of Range makes i+1 include i itself, so an item
        // may stay where it is. Lists of 0 or 1 items are left unchanged.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            var item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    public static T Random<T>(this IList<T> list)
    {
        // On an empty list Range(0, 0) returns 0, and indexing position 0 throws.
        return list[UnityEngine.Random.Range(0, list.Count)];
    }
}

public static class UnityExtensions
{
    public static string ToHex(this Color color)
    {
        // Alpha is dropped and there is no leading '#': Color(1, 0.5, 0) gives "FF8000", because
        // 127.5 rounds to 128, which is 0x80.
        return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
    }

    private static int ToByte(float value)
    {
        // Clamp01 keeps out-of-range channels such as 1.2 or -0.1 to 255 or 0.
        return Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);
    }

    public static bool IsInLayer(this LayerMask mask, GameObject gameObject)
    {
        // An object on layer 8 tests bit 256 of the mask.
        return (mask.value & (1 << gameObject.layer)) != 0;
    }

    public static void SetValue(this Toggle toggle, bool value)
    {
        // The listeners of onValueChanged do not fire, so settings can be shown without being
        // saved back.
        toggle.SetIsOnWithoutNotify(value);
    }

    public static Toggle GetActiveToggle(this ToggleGroup group)
    {
        // Returns null when no toggle in the group is on.
        return group.ActiveToggles().FirstOrDefault();
    }
}

public static class AnalyticsExtensions
{
    public static AnalyticsAbility ToAnalytics(this Ability ability)
    {
        return (AnalyticsAbility)ability;
    }

    public static AnalyticsTeam ToAnalytics(this Team team)
    {
        return (AnalyticsTeam)team;
    }

    public static AnalyticsWinner ToAnalytics(this Winner winner)
    {
        return (AnalyticsWinner)winner;
    }
}
