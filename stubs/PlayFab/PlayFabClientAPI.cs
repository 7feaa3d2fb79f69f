// Stand-in for the game back-end's client API (PlayFab.PlayFabClientAPI): a plain in-process back-end; users kept in memory, title data, catalogs and stores from PlayFabData.json, every answer on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

namespace PlayFab
{
    // The stand-in's own switches and store, for the host and tests.
    public static class PlayFabStandIn
    {
        public static bool FailEveryCall;
        internal class User { public string Id; public Dictionary<string, string> ReadOnly = new(); public Dictionary<string, int> Currency = new(); }
        internal class Order { public string UserId; public CatalogItem Item; public Dictionary<string, uint> Prices; public bool Paid; }
        internal static readonly Dictionary<string, User> Users = new(), Logins = new();
        internal static readonly Dictionary<string, Order> Orders = new();
        internal static readonly HashSet<string> UsedReceipts = new();
        internal static User Current;
        static JObject data;
        internal static JObject Data
        {
            get
            {
                if (data != null) return data;
                var asm = typeof(PlayFabStandIn).Assembly;
                using var s = asm.GetManifestResourceStream(asm.GetManifestResourceNames().First(n => n.EndsWith("PlayFabData.json")));
                return data = JObject.Parse(new StreamReader(s).ReadToEnd());
            }
        }

        public static void Reset() { FailEveryCall = false; Users.Clear(); Logins.Clear(); Orders.Clear(); UsedReceipts.Clear(); Current = null; }
        public static int GetCoins(string playFabId, string currency = "CS") => Users[playFabId].Currency.GetValueOrDefault(currency);
        public static void SetCoins(string playFabId, int amount, string currency = "CS") => Users[playFabId].Currency[currency] = amount;

        internal static List<CatalogItem> Catalog(string version)
        {
            if (!(Data["catalogs"][version ?? (string)Data["primaryCatalog"]] is JArray items)) throw Refuse(PlayFabErrorCode.CatalogNotFound, "catalog '" + version + "' not found");
            return items.Select(i =>
            {
                var o = (JObject)i.DeepClone();
                if (o["CustomData"] is JObject c) o["CustomData"] = c.ToString(Newtonsoft.Json.Formatting.None);
                return o.ToObject<CatalogItem>();
            }).ToList();
        }

        internal static CatalogItem Item(string version, string id) =>
            Catalog(version).FirstOrDefault(i => i.ItemId == id) ?? throw Refuse(PlayFabErrorCode.ItemNotFound, "item '" + id + "' not found");

        internal static uint? RealMoneyCents(string itemId) =>
            Catalog(null).FirstOrDefault(i => i.ItemId == itemId)?.VirtualCurrencyPrices?.TryGetValue("RM", out var c) == true ? c : null;

        internal static string Title(string key) { var v = Data["titleData"][key]; return v.Type == JTokenType.String ? (string)v : v.ToString(Newtonsoft.Json.Formatting.None); }
        internal static int Int(User u, string key) => int.TryParse(u.ReadOnly.GetValueOrDefault(key), out var v) ? v : 0;

        internal static void Grant(User u, CatalogItem item)
        {
            foreach (var c in item.Bundle?.BundledVirtualCurrencies ?? new()) u.Currency[c.Key] = u.Currency.GetValueOrDefault(c.Key) + (int)c.Value;
            if (item.CustomData != null) AddCharges(u, JObject.Parse(item.CustomData));
        }

        internal static void AddCharges(User u, JToken d)
        {
            foreach (var key in new[] { "respawnCharge", "abilityCharge" })
                if (d[key] != null) u.ReadOnly[key] = (Int(u, key) + (int)d[key]).ToString();
        }

        internal static JsonObject Charges(User u) => new JsonObject { ["respawnCharge"] = Int(u, "respawnCharge"), ["abilityCharge"] = Int(u, "abilityCharge") };
        internal static string NewId() => System.Random.Shared.NextInt64().ToString("X16");
        internal static Refused Refuse(PlayFabErrorCode code, string message) => new Refused { Error = new PlayFabError(code, message) };
        internal static void Require(bool ok, PlayFabErrorCode code, string message) { if (!ok) throw Refuse(code, message); }
        internal class Refused : Exception { public PlayFabError Error; }
    }

    public static class PlayFabClientAPI
    {
        static void Call<T>(Action<T> ok, Action<PlayFabError> fail, Func<PlayFabStandIn.User, T> work, bool needsLogin = true) => Host.Later(() =>
        {
            T result;
            try
            {
                PlayFabStandIn.Require(!PlayFabStandIn.FailEveryCall, PlayFabErrorCode.ServiceUnavailable, "the back-end is unavailable");
                PlayFabStandIn.Require(!needsLogin || PlayFabStandIn.Current != null, PlayFabErrorCode.NotAuthenticated, "not logged in");
                result = work(PlayFabStandIn.Current);
            }
            catch (PlayFabStandIn.Refused r) { fail?.Invoke(r.Error); return; }
            ok?.Invoke(result);
        });

        static LoginResult Login(string kind, string id, bool? create)
        {
            PlayFabStandIn.Require(!string.IsNullOrEmpty(id), PlayFabErrorCode.InvalidParams, kind + " id missing");
            var made = !PlayFabStandIn.Logins.TryGetValue(kind + ":" + id, out var u);
            if (made)
            {
                PlayFabStandIn.Require(create == true, PlayFabErrorCode.AccountNotFound, "user not found");
                u = new PlayFabStandIn.User { Id = PlayFabStandIn.NewId() };
                foreach (var c in (JObject)PlayFabStandIn.Data["newPlayer"]["currencies"]) u.Currency[c.Key] = 0;
                PlayFabStandIn.Users[u.Id] = PlayFabStandIn.Logins[kind + ":" + id] = u;
            }
            PlayFabStandIn.Current = u;
            // The result carries only PlayFabId and NewlyCreated, whereas a real login also
            // returns a SessionTicket and other account data.
            return new LoginResult { PlayFabId = u.Id, NewlyCreated = made };
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, _ => Login("device", request.AndroidDeviceId, request.CreateAccount), false);

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, _ => Login("custom", request.CustomId, request.CreateAccount), false);

        /// <summary>
        /// The request's fields are ignored and the token is a fresh random value, whereas the real
        /// service issues a token for the given Photon application.
        /// </summary>
        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u => new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = Guid.NewGuid().ToString("N") });

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u => new GetTitleDataResult
            {
                Data = ((JObject)PlayFabStandIn.Data["titleData"]).Properties().Where(p => request.Keys == null || request.Keys.Contains(p.Name))
                    .ToDictionary(p => p.Name, p => PlayFabStandIn.Title(p.Name))
            });

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u => new GetCatalogItemsResult { Catalog = PlayFabStandIn.Catalog(request.CatalogVersion) });

        static JObject Store(string storeId, string catalog)
        {
            var s = PlayFabStandIn.Data["stores"][storeId ?? ""] as JObject;
            PlayFabStandIn.Require(s != null && (catalog == null || (string)s["CatalogVersion"] == catalog), PlayFabErrorCode.StoreNotFound, "store '" + storeId + "' not found");
            return s;
        }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u => new GetStoreItemsResult { Store = Store(request.StoreId, request.CatalogVersion)["Store"].ToObject<List<StoreItem>>() });

        /// <summary>
        /// request.Keys and request.PlayFabId are ignored, so all of the current user's read-only
        /// data comes back; the real call can filter by keys and read another player's data.
        /// </summary>
        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u => new GetUserDataResult { Data = u.ReadOnly.ToDictionary(p => p.Key, p => new UserDataRecord { Value = p.Value }) });

        /// <summary>
        /// Only currency balances come back, whereas the real call also lists the player's
        /// inventory items.
        /// </summary>
        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u => new GetUserInventoryResult { VirtualCurrency = new Dictionary<string, int>(u.Currency) });

        /// <summary>
        /// Refusals inside these built-in functions reach errorCallback, whereas with real
        /// CloudScript an error thrown inside a script comes back in the result's Error field
        /// through the success callback.
        /// </summary>
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u => new ExecuteCloudScriptResult { FunctionResult = CloudScript(u, request.FunctionName, request.FunctionParameter == null ? new JObject() : JObject.FromObject(request.FunctionParameter)) });

        static object CloudScript(PlayFabStandIn.User u, string name, JObject p)
        {
            switch (name)
            {
                case "preparePlayer":
                    var made = !u.ReadOnly.ContainsKey("nickname");
                    if (made)
                    {
                        var np = PlayFabStandIn.Data["newPlayer"];
                        u.ReadOnly["nickname"] = (string)np["nicknamePrefix"] + System.Random.Shared.Next(1000, 10000);
                        u.ReadOnly["respawnCharge"] = (string)np["respawnCharge"];
                        u.ReadOnly["abilityCharge"] = (string)np["abilityCharge"];
                        foreach (var c in (JObject)np["currencies"]) u.Currency[c.Key] = u.Currency.GetValueOrDefault(c.Key) + (int)c.Value;
                    }
                    return new JsonObject { ["prepared"] = made };
                case "consumeCharge":
                    var type = (string)p["type"]; var amount = (int?)p["amount"] ?? 0;
                    PlayFabStandIn.Require((type == "respawn" || type == "ability") && amount > 0, PlayFabErrorCode.InvalidParams, "bad charge type or amount");
                    var have = PlayFabStandIn.Int(u, type + "Charge");
                    PlayFabStandIn.Require(have >= amount, PlayFabErrorCode.InsufficientFunds, "not enough " + type + " charges");
                    u.ReadOnly[type + "Charge"] = (have - amount).ToString();
                    return PlayFabStandIn.Charges(u);
                case "giveVideoAdReward":
                    PlayFabStandIn.AddCharges(u, JObject.Parse(PlayFabStandIn.Title("videoAd"))["reward"]);
                    return PlayFabStandIn.Charges(u);
                case "setNickname":
                    var nick = ((string)p["nickname"])?.Trim();
                    PlayFabStandIn.Require(!string.IsNullOrEmpty(nick), PlayFabErrorCode.InvalidParams, "empty nickname");
                    u.ReadOnly["nickname"] = nick;
                    return null;
                case "setRateAppPhase":
                    var phase = (string)p["phase"];
                    PlayFabStandIn.Require(!string.IsNullOrEmpty(phase), PlayFabErrorCode.InvalidParams, "empty phase");
                    u.ReadOnly["rateAppPhase"] = phase;
                    return null;
            }
            throw PlayFabStandIn.Refuse(PlayFabErrorCode.CloudScriptNotFound, "no cloud script function '" + name + "'");
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u =>
            {
                PlayFabStandIn.Require(!string.IsNullOrEmpty(request.ReceiptJson) && !string.IsNullOrEmpty(request.Signature), PlayFabErrorCode.InvalidReceipt, "receipt or signature missing");
                PlayFabStandIn.Require(UnityEngine.Purchasing.PurchasingStandIn.Sign(request.ReceiptJson) == request.Signature, PlayFabErrorCode.InvalidReceipt, "bad signature");
                var receipt = JObject.Parse(request.ReceiptJson);
                var orderId = (string)receipt["orderId"];
                PlayFabStandIn.Require(!string.IsNullOrEmpty(orderId) && (int?)receipt["purchaseState"] == 0, PlayFabErrorCode.InvalidReceipt, "receipt not purchased");
                PlayFabStandIn.Require(!PlayFabStandIn.UsedReceipts.Contains(orderId), PlayFabErrorCode.ReceiptAlreadyUsed, "receipt already used");
                var item = PlayFabStandIn.Item(null, (string)receipt["productId"]);
                PlayFabStandIn.Require(request.PurchasePrice == null || item.VirtualCurrencyPrices?.GetValueOrDefault("RM") == request.PurchasePrice, PlayFabErrorCode.InvalidParams, "price does not match the catalog");
                PlayFabStandIn.UsedReceipts.Add(orderId);
                PlayFabStandIn.Grant(u, item);
                u.ReadOnly["hasRealMoneyPayment"] = "true";
                return new ValidateGooglePlayPurchaseResult();
            });

        public static void StartPurchase(StartPurchaseRequest request, Action<StartPurchaseResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u =>
            {
                // Only one item per order is accepted, whereas the real call takes a list of
                // several items.
                PlayFabStandIn.Require(request.Items?.Count == 1 && request.Items[0].Quantity > 0, PlayFabErrorCode.InvalidParams, "one item expected");
                var want = request.Items[0];
                var storeItem = Store(request.StoreId, request.CatalogVersion)["Store"].FirstOrDefault(i => (string)i["ItemId"] == want.ItemId)
                    ?? throw PlayFabStandIn.Refuse(PlayFabErrorCode.ItemNotFound, "item '" + want.ItemId + "' not in store");
                var order = new PlayFabStandIn.Order
                {
                    UserId = u.Id, Item = PlayFabStandIn.Item(request.CatalogVersion, want.ItemId),
                    Prices = storeItem["VirtualCurrencyPrices"].ToObject<Dictionary<string, uint>>().ToDictionary(p => p.Key, p => p.Value * want.Quantity)
                };
                var id = PlayFabStandIn.NewId();
                PlayFabStandIn.Orders[id] = order;
                return new StartPurchaseResult { OrderId = id, PaymentOptions = order.Prices.Select(p => new PaymentOption { Currency = p.Key, ProviderName = "TitleVC", Price = p.Value }).ToList() };
            });

        static PlayFabStandIn.Order Order(PlayFabStandIn.User u, string id) =>
            id != null && PlayFabStandIn.Orders.TryGetValue(id, out var o) && o.UserId == u.Id ? o : throw PlayFabStandIn.Refuse(PlayFabErrorCode.PurchaseDoesNotExist, "order '" + id + "' not found");

        public static void PayForPurchase(PayForPurchaseRequest request, Action<PayForPurchaseResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u =>
            {
                var o = Order(u, request.OrderId);
                PlayFabStandIn.Require(!o.Paid, PlayFabErrorCode.InvalidParams, "order already paid");
                PlayFabStandIn.Require(request.Currency != null && o.Prices.TryGetValue(request.Currency, out var price), PlayFabErrorCode.InvalidParams, "order not payable in '" + request.Currency + "'");
                var have = u.Currency.GetValueOrDefault(request.Currency);
                PlayFabStandIn.Require(have >= o.Prices[request.Currency], PlayFabErrorCode.InsufficientFunds, "insufficient funds: " + have + " " + request.Currency + " of " + o.Prices[request.Currency]);
                u.Currency[request.Currency] = have - (int)o.Prices[request.Currency];
                o.Paid = true;
                return new PayForPurchaseResult { OrderId = request.OrderId };
            });

        public static void ConfirmPurchase(ConfirmPurchaseRequest request, Action<ConfirmPurchaseResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, u =>
            {
                var o = Order(u, request.OrderId);
                PlayFabStandIn.Require(o.Paid, PlayFabErrorCode.InvalidParams, "order not paid");
                PlayFabStandIn.Orders.Remove(request.OrderId);
                PlayFabStandIn.Grant(u, o.Item);
                // The returned instance holds only an ItemId and nothing is added to an inventory,
                // whereas the real call returns full item instances from the player's inventory.
                return new ConfirmPurchaseResult { OrderId = request.OrderId, Items = new List<ItemInstance> { new ItemInstance { ItemId = o.Item.ItemId } } };
            });
    }
}
