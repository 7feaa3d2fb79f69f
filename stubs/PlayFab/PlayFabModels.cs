// Stand-in for the game back-end's client models, errors and JSON helpers (PlayFab.ClientModels, PlayFab, PlayFab.Json): plain data classes; JSON handed on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab
{
    /// <summary>
    /// Only twelve codes here, numbered by position from 0, whereas the real PlayFabErrorCode has
    /// far more and gives each its own fixed number, so a cast to int differs.
    /// </summary>
    public enum PlayFabErrorCode { ServiceUnavailable, NotAuthenticated, InvalidParams, AccountNotFound, CatalogNotFound, StoreNotFound, ItemNotFound, InsufficientFunds, PurchaseDoesNotExist, InvalidReceipt, ReceiptAlreadyUsed, CloudScriptNotFound }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public PlayFabError(PlayFabErrorCode error, string message) { Error = error; ErrorMessage = message; }
        /// <summary>
        /// The report here is the code's name, a colon and the message; the real
        /// GenerateErrorReport starts from the API endpoint and appends any error details.
        /// </summary>
        public string GenerateErrorReport() => Error + ": " + ErrorMessage;
    }
}

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object> { }

    public static class JsonWrapper
    {
        public static T DeserializeObject<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        public static object DeserializeObject(string json) => Plain(JToken.Parse(json));
        internal static object Plain(JToken t)
        {
            if (t is JObject o) { var r = new JsonObject(); foreach (var p in o.Properties()) r[p.Name] = Plain(p.Value); return r; }
            if (t is JArray a) return a.Select(Plain).ToList();
            return ((JValue)t).Value;
        }
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithAndroidDeviceIDRequest { public string AndroidDeviceId; public bool? CreateAccount; }
    public class LoginWithCustomIDRequest { public string CustomId; public bool? CreateAccount; }
    public class LoginResult { public string PlayFabId; public bool NewlyCreated; }
    public class GetPhotonAuthenticationTokenRequest { public string PhotonApplicationId; }
    public class GetPhotonAuthenticationTokenResult { public string PhotonCustomAuthenticationToken; }
    public class GetTitleDataRequest { public List<string> Keys; }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }
    public class GetCatalogItemsRequest { public string CatalogVersion; }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
    public class CatalogItem { public string ItemId, CustomData; public CatalogItemBundleInfo Bundle; public Dictionary<string, uint> VirtualCurrencyPrices; }
    public class CatalogItemBundleInfo { public Dictionary<string, uint> BundledVirtualCurrencies; }
    public class GetStoreItemsRequest { public string CatalogVersion, StoreId; }
    public class GetStoreItemsResult { public List<StoreItem> Store; }
    public class StoreItem { public string ItemId; public Dictionary<string, uint> VirtualCurrencyPrices; }
    public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; }
    public class ExecuteCloudScriptResult { public object FunctionResult; }
    public class GetUserDataRequest { }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UserDataRecord { public string Value; }
    public class GetUserInventoryRequest { }
    public class GetUserInventoryResult { public Dictionary<string, int> VirtualCurrency; }
    public class ValidateGooglePlayPurchaseRequest { public string CurrencyCode, ReceiptJson, Signature; public uint? PurchasePrice; }
    public class ValidateGooglePlayPurchaseResult { }
    public class StartPurchaseRequest { public string CatalogVersion, StoreId; public List<ItemPurchaseRequest> Items; }
    public class ItemPurchaseRequest { public string ItemId; public uint Quantity; }
    public class StartPurchaseResult { public string OrderId; public List<PaymentOption> PaymentOptions; }
    public class PaymentOption { public string Currency, ProviderName; public uint Price; }
    public class PayForPurchaseRequest { public string OrderId, Currency, ProviderName; }
    public class PayForPurchaseResult { public string OrderId; }
    public class ConfirmPurchaseRequest { public string OrderId; }
    public class ConfirmPurchaseResult { public string OrderId; public List<ItemInstance> Items; }
    public class ItemInstance { public string ItemId; }
}
