// Stand-in for the game engine's data helpers and attributes (PlayerPrefs in a JSON file, JsonUtility over Newtonsoft.Json, inspector attributes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
/// <summary>
/// Only ints and floats are stored in this stub; Unity's PlayerPrefs also stores strings and has
/// HasKey and DeleteKey.
/// </summary>
public static class PlayerPrefs {
    static Dictionary<string, JToken> data;
    static bool dirty;
    // the file: $UNITY_PLAYERPREFS, or playerprefs.json under the user's home (the temp dir when there is none)
    static string FilePath {
        get {
            var p = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
            if (!string.IsNullOrEmpty(p)) return p;
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, ".standin-game", "playerprefs.json");
        }
    }
    static Dictionary<string, JToken> Data {
        get {
            if (data != null) return data;
            data = new Dictionary<string, JToken>();
            try { if (File.Exists(FilePath)) foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties()) data[p.Name] = p.Value; }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable file " + FilePath + ": " + e.Message); }
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (dirty) Save(); };
            return data;
        }
    }
    static void Put(string key, JToken v) { Data[key] = v; dirty = true; }
    public static void SetInt(string key, int value) => Put(key, new JValue(value));
    public static void SetFloat(string key, float value) => Put(key, new JValue(value));
    public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? v.Value<int>() : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0) => Data.TryGetValue(key, out var v) && v.Type == JTokenType.Float ? v.Value<float>() : defaultValue;
    public static void Save() {
        var path = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, new JObject(Data.Select(p => new JProperty(p.Key, p.Value))).ToString());
        dirty = false;
    }
}

/// <summary>
/// This stub only reads JSON. Unity's JsonUtility also has ToJson and FromJsonOverwrite, and it
/// skips dictionaries, which this stub fills.
/// </summary>
public static class JsonUtility {
    // the engine's rule: public and [SerializeField] fields, no properties
    sealed class Fields : DefaultContractResolver {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization ms) =>
            type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                .Select(f => { var p = CreateProperty(f, ms); p.Readable = p.Writable = true; return p; }).ToList();
    }
    static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Fields(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
    public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
    public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, settings);
}

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } }
/// <summary>
/// Header text and range bounds are dropped in this stub; Unity keeps them for the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute {
    /// <summary>
    /// Unity also accepts two or three types, kept in m_Type1 and m_Type2, while this stub takes
    /// only one.
    /// </summary>
    public Type m_Type0;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
}
}
