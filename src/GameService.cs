/*
 * Connects the game to PlayFab for device login, title economy data, the player profile and
 * purchases, and to Unity IAP for real-money coin packs. Login runs PlayFab login and then a
 * Photon token request, and only then sets loggedIn. LoadGameData and LoadPlayerData require that
 * flag and each runs a chain of PlayFab calls: every success starts the next step, and any failure
 * ends the chain by passing false to the callback. IsReady needs all three flags. The public
 * actions that change coins, charges or the nickname check it, update the local profile and raise
 * events at once, and then call a cloud script. Loading game data also starts Unity IAP, whose
 * callbacks fill in localized prices and finish pending coin purchases through one stored
 * callback.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.Purchasing;

public class GameService : MonoBehaviour, IGameService, IStoreListener
{
    /// <summary>
    /// Virtual currency code used to read bundled amounts, store prices, the inventory balance and
    /// payment options, so every lookup depends on this one code.
    /// </summary>
    private const string CurrencyId = "CS";

    private string playfabId;
    /// <summary>
    /// Taken from the login result and copied onto the profile as IsNewPlayer in GetProfile; Logout
    /// clears it.
    /// </summary>
    private bool newlyCreated;
    private bool loggedIn;
    /// <summary>
    /// Logout does not reset this flag, so after a new login LoadGameData reports success at once
    /// without reloading title data or catalogs.
    /// </summary>
    private bool gameDataLoaded;
    private bool playerDataLoaded;

    /// <summary>
    /// Set by GetGameData. Its chargesStore id is used for the charges store and for purchases. Its
    /// pack name arrays fix the index order for GetCoinsPackAt and GetChargesPackAt and decide
    /// which products Unity IAP registers.
    /// </summary>
    private EconomyData economyData;
    private VideoAdData videoAdData;

    private PlayerProfile profile;

    private IAnalyticsService analyticsService;

    private IStoreController storeController;
    /// <summary>
    /// Holds the single pending coin purchase. BuyCoins sets it and CompletePurchase clears it
    /// before invoking, so each stored callback runs at most once.
    /// </summary>
    private Action<PurchaseResult> purchaseCallback;

    /// <summary>
    /// Both bounds are inclusive and are compared against the trimmed nickname in IsValidNickname.
    /// </summary>
    private int MinNicknameLength = 3;
    private int MaxNicknameLength = 12;

    /// <summary>
    /// Keyed by catalog ItemId. Edits read an entry, change it and store it back under the same
    /// key, so the change reaches the dictionary even if the pack is a value type.
    /// </summary>
    private Dictionary<string, CoinsPack> coinsPacksByName = new Dictionary<string, CoinsPack>();
    private Dictionary<string, ChargesPack> chargesPacksByName = new Dictionary<string, ChargesPack>();
    
    public bool IsReady => loggedIn && gameDataLoaded && playerDataLoaded;
    public string ActualGameVersion { get; set; }
    public VideoAdReward VideoAdReward { get; set; }
    public IPlayerProfile Profile => profile;
    /// <summary>
    /// Becomes true once OnInitialized stores the controller. It stays false if Unity IAP
    /// initialization fails, and BuyCoins then reports Failure.
    /// </summary>
    private bool PurchaserInitialized => storeController != null;

    public event Action NicknameChanged;
    public event Action CoinsChanged;
    public event Action ChargesChanged;

    private void Awake()
    {
        analyticsService = GetComponent<IAnalyticsService>();
    }

    private void Start()
    {
    }

    #region Group of methods for login and init service

    /// <summary>
    /// The callback receives true only after both the PlayFab login and the Photon token request
    /// succeed. Calling Login while logged in first clears the session through Logout.
    /// </summary>
    public void Login(Action<bool> callback) 
    {
        if (loggedIn)
        {
            Logout();
        }

        if (Log.level >= LogLevel.Info) Debug.Log("Service: login...");
        PlayfabLoginViaAndroid(callback);
    }

    /// <summary>
    /// Clears identity and player state only. Economy data, both pack dictionaries and the store
    /// controller survive, so a later login can reuse them.
    /// </summary>
    public void Logout() 
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: logout");

        playfabId = null;
        newlyCreated = false;
        
        loggedIn = false;
        playerDataLoaded = false;
        profile = null;
    }

    private void PlayfabLoginViaAndroid(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: playfab login");

        // The device identifier with CreateAccount set means the first login on a device creates a
        // PlayFab account, which the result reports through NewlyCreated.
        var request = new LoginWithAndroidDeviceIDRequest
        {
            AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
            CreateAccount = true
        };

        PlayFabClientAPI.LoginWithAndroidDeviceID(request, result =>
        {
            playfabId = result.PlayFabId;
            newlyCreated = result.NewlyCreated;
            // The analytics user id is set before the Photon step, so it is set even if the token
            // request fails and loggedIn stays false.
            analyticsService.SetUserId(playfabId);
            GetPhotonAuthenticationToken(callback);
        }, error =>
        {
            HandleError("playfab_login", error);
            callback(false);
        });
    }

    /// <summary>
    /// Same flow as the Android login, but the account is keyed by the caller-supplied custom id.
    /// </summary>
    private void PlayfabLoginViaPC(string customId, Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: playfab login");

        var request = new LoginWithCustomIDRequest
        {
            CustomId = customId,
            CreateAccount = true
        };

        PlayFabClientAPI.LoginWithCustomID(request, result =>
        {
            playfabId = result.PlayFabId;
            newlyCreated = result.NewlyCreated;
            analyticsService.SetUserId(playfabId);
            GetPhotonAuthenticationToken(callback);
        }, error =>
        {
            HandleError("playfab_login", error);
            callback(false);
        });
    }

    /// <summary>
    /// loggedIn is set only here, after the token arrives, so a PlayFab login whose Photon step
    /// fails leaves the service logged out.
    /// </summary>
    private void GetPhotonAuthenticationToken(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: get photon auth token");

        var request = new GetPhotonAuthenticationTokenRequest
        {
            PhotonApplicationId = PhotonNetwork.PhotonServerSettings.AppID
        };

        PlayFabClientAPI.GetPhotonAuthenticationToken(request, result =>
        {
            // The values stored on PhotonNetwork carry the PlayFab id as username and the
            // PlayFab-issued token, so a later Photon connection authenticates as the same PlayFab
            // account.
            var authValues = new AuthenticationValues { AuthType = CustomAuthenticationType.Custom };
            authValues.AddAuthParameter("username", playfabId);
            authValues.AddAuthParameter("token", result.PhotonCustomAuthenticationToken);
            PhotonNetwork.AuthValues = authValues;

            loggedIn = true;
            callback(true);
        }, error =>
        {
            HandleError("photon_auth_token", error);
            callback(false);
        });
    }
    #endregion

    #region Group of methods for game data
    /// <summary>
    /// Needs a prior login. The "actualVersion" key must exist in title data, because the
    /// dictionary indexer throws on a missing key.
    /// </summary>
    public void LoadActualGameVersion(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: load actual game version");

        if (CheckIfNotLoggedIn())
        {
            callback(false);
            return;
        }

        var request = new GetTitleDataRequest
        {
            Keys = new List<string> { "actualVersion" }
        };

        PlayFabClientAPI.GetTitleData(request, result =>
        {
            ActualGameVersion = result.Data["actualVersion"];
            callback(true);
        }, error =>
        {
            HandleError("load_actual_game_version", error);
            callback(false);
        });
    }
    
    /// <summary>
    /// Runs GetGameData, GetCoinsCatalog, GetChargesCatalog and GetChargesStore in that order. A
    /// call made after a successful load returns true without any requests.
    /// </summary>
    public void LoadGameData(Action<bool> callback) 
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: load game data...");
        
        if (CheckIfNotLoggedIn())
        {
            callback(false);
            return;
        }
        else if (gameDataLoaded)
        {
            if (Log.level >= LogLevel.Info) Debug.Log("Service: game data already loaded");
            callback(true);
            return;
        }
        
        GetGameData(success =>
        {
            if (success)
            {
                gameDataLoaded = true;
                // Unity IAP starts only after both catalogs are filled, because OnInitialized
                // looks up each coin pack in coinsPacksByName.
                InitializeUnityPurchasing();
            }

            callback(success);
        });
    }

    private void GetGameData(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: get game data");

        var request = new GetTitleDataRequest
        {
            Keys = new List<string> { "economy", "videoAd" }
        };

        PlayFabClientAPI.GetTitleData(request, result =>
        {
            // Both "economy" and "videoAd" must be present and hold JSON whose keys match the
            // field names of EconomyData and VideoAdData.
            economyData = JsonWrapper.DeserializeObject<EconomyData>(result.Data["economy"]);
            videoAdData = JsonWrapper.DeserializeObject<VideoAdData>(result.Data["videoAd"]);

            // Copies the configured reward amounts into the public VideoAdReward so callers can
            // read them without the internal VideoAdData type.
            VideoAdReward = new VideoAdReward
            {
                respawnCharge = videoAdData.reward.respawnCharge,
                abilityCharge = videoAdData.reward.abilityCharge
            };

            GetCoinsCatalog(callback);
        }, error =>
        {
            HandleError("get_game_data", error);
            callback(false);
        });
    }
    
    private void GetCoinsCatalog(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: get coins catalog");

        var request = new GetCatalogItemsRequest
        {
            CatalogVersion = "Shop"
        };

        PlayFabClientAPI.GetCatalogItems(request, result =>
        {
            // Clearing first lets a reload refill the map. Within one catalog, a repeated ItemId
            // still makes Add throw.
            coinsPacksByName.Clear();
            foreach (var item in result.Catalog)
            {
                // CustomData must be a JSON object with numeric "coins" and "bonus". The total
                // granted comes separately from the bundle's amount of CurrencyId. OnInitialized
                // later overwrites localizedPrice for every pack Unity IAP returns a product for.
                var customData = JsonWrapper.DeserializeObject(item.CustomData) as IDictionary<string, object>;
                
                coinsPacksByName.Add(item.ItemId, new CoinsPack
                {
                    name = item.ItemId,
                    localizedPrice = "???",
                    coins = Convert.ToInt32(customData["coins"]),
                    bonus = Convert.ToInt32(customData["bonus"]),
                    total = (int)item.Bundle.BundledVirtualCurrencies[CurrencyId],
                });
            }

            GetChargesCatalog(callback);
        }, error =>
        {
            HandleError("get_coins_catalog", error);
            callback(false);
        });
    }
    
    private void GetChargesCatalog(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: get charges catalog");

        var request = new GetCatalogItemsRequest
        {
            CatalogVersion = "Charges Packs"
        };

        PlayFabClientAPI.GetCatalogItems(request, result =>
        {
            chargesPacksByName.Clear();
            foreach (var item in result.Catalog)
            {
                // Each charges item's CustomData must hold "respawnCharge" and "abilityCharge".
                // The coin price is not in the catalog and is filled in by GetChargesStore.
                var customData = JsonWrapper.DeserializeObject(item.CustomData) as IDictionary<string, object>;

                chargesPacksByName.Add(item.ItemId, new ChargesPack
                {
                    name = item.ItemId,
                    respawnCharge = Convert.ToInt32(customData["respawnCharge"]),
                    abilityCharge = Convert.ToInt32(customData["abilityCharge"]),
                });
            }

            GetChargesStore(callback);
        }, error =>
        {
            HandleError("get_charges_catalog", error);
            callback(false);
        });
    }
    
    /// <summary>
    /// The store listing supplies the coin price of each pack. Every store item must already exist
    /// in the charges catalog and have a price in CurrencyId, or the indexers throw inside the
    /// callback.
    /// </summary>
    private void GetChargesStore(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: get charges store");
        
        var request = new GetStoreItemsRequest
        {
            CatalogVersion = "Charges Packs",
            StoreId = economyData.chargesStore,
        };

        PlayFabClientAPI.GetStoreItems(request, result =>
        {
            foreach (var item in result.Store)
            {
                var chargesPack = chargesPacksByName[item.ItemId];
                chargesPack.coinsPrice = (int)item.VirtualCurrencyPrices[CurrencyId];
                chargesPacksByName[item.ItemId] = chargesPack;
            }

            callback(true);
        }, error =>
        {
            HandleError("get_charges_store", error);
            callback(false);
        });
    }
    #endregion

    #region Group of methods for player data
    /// <summary>
    /// There is no already-loaded shortcut here, so each call reruns the whole chain.
    /// playerDataLoaded takes the chain's result, so a failed reload makes IsReady false.
    /// </summary>
    public void LoadPlayerData(Action<bool> callback) 
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: load player data...");
        
        if (CheckIfNotLoggedIn())
        {
            callback(false);
            return;
        }
        
        PreparePlayer(success =>
        {
            playerDataLoaded = success;

            callback(success);
        });
    }
    private void PreparePlayer(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: prepare player");
        
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "preparePlayer"
        };

        // The cloud script result is ignored. The profile is read only after the script returns,
        // so the read-only data fetched next reflects whatever the script wrote.
        PlayFabClientAPI.ExecuteCloudScript(request, _ =>
        {
            GetProfile(callback);
        }, error =>
        {
            HandleError("prepare_player", error);
            callback(false);
        });
    }
    
    private void GetProfile(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: get profile");

        var request = new GetUserDataRequest();
        
        // A request with no keys returns every read-only data record of the current player.
        PlayFabClientAPI.GetUserReadOnlyData(request, result =>
        {
            profile = ParseProfile(result.Data);
            // Id and IsNewPlayer come from the login state, not from stored user data.
            profile.Id = playfabId;
            profile.IsNewPlayer = newlyCreated;
            GetInventory(callback);
        }, error =>
        {
            HandleError("get_profile", error);
            callback(false);
        });
    }

    private void GetInventory(Action<bool> callback)
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: get inventory");

        var request = new GetUserInventoryRequest();

        PlayFabClientAPI.GetUserInventory(request, result =>
        {
            // The balance must contain CurrencyId. Reaching this line is the last step of the
            // player chain, so only now does the callback report true.
            profile.Coins = result.VirtualCurrency[CurrencyId];
            callback(true);
        }, error =>
        {
            HandleError("get_inventory", error);
            callback(false);
        });
    }

    /// <summary>
    /// "nickname", "respawnCharge" and "abilityCharge" are required, and int.Parse throws on
    /// non-integer text. The two optional keys are checked first and otherwise keep the property
    /// defaults. Avatar, skin, pose and weapon are fixed values, not read from data.
    /// </summary>
    private PlayerProfile ParseProfile(Dictionary<string, UserDataRecord> data)
    {
        var parsedProfile = new PlayerProfile
        {
            Nickname = data["nickname"].Value,
            Avatar = "a_male",
            Skin = "s_m_red",
            Pose = "p_default",
            Weapon = "w_rifle_2le_red",
            RespawnCharge = int.Parse(data["respawnCharge"].Value),
            AbilityCharge = int.Parse(data["abilityCharge"].Value)
        };

        if (data.ContainsKey("hasRealMoneyPayment"))
        {
            parsedProfile.HasRealMoneyPayment = bool.Parse(data["hasRealMoneyPayment"].Value);
        }
        if (data.ContainsKey("rateAppPhase"))
        {
            parsedProfile.RateAppPhase = ParseEnum<RateAppPhase>(data["rateAppPhase"].Value);
        }

        return parsedProfile;
    }
    
    /// <summary>
    /// Enum.IsDefined with a string matches member names exactly, case included. For example,
    /// "Rated" parses to RateAppPhase.Rated, while "rated" or an unknown name yields default(T)
    /// instead of throwing.
    /// </summary>
    private T ParseEnum<T>(string value)
    {
        return Enum.IsDefined(typeof(T), value) ? (T) Enum.Parse(typeof(T), value) : default(T);
    }
    #endregion

    #region Group of methods for purchasing
    /// <summary>
    /// Each economy coin pack name is registered as a consumable product, so these names must match
    /// the app store product ids. Initialization is asynchronous and ends in OnInitialized or
    /// OnInitializeFailed.
    /// </summary>
    private void InitializeUnityPurchasing()
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: initialize unity purchasing");

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (var item in economyData.coinsPacks)
        {
            builder.AddProduct(item, ProductType.Consumable);
        }

        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Storing the controller is what enables BuyCoins. Every name in economyData.coinsPacks must
    /// also exist in the Shop catalog, because the indexer throws otherwise. Products the store
    /// does not return keep their earlier price text.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) 
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: unity purchasing initialized");

        storeController = controller;

        foreach (var item in economyData.coinsPacks)
        {
            var product = storeController.products.WithID(item);
            if (product != null)
            {
                var coinsPack = coinsPacksByName[item];
                coinsPack.localizedPrice = product.metadata.localizedPriceString;
                coinsPacksByName[item] = coinsPack;
            }
        }
    }

    /// <summary>
    /// Failure is only logged. storeController stays null, so every later BuyCoins reports Failure.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error) 
    {
        HandleError("init_purchaser", error.ToString());
    }

    /// <summary>
    /// Every path returns Complete, including while server validation is still running. Unity IAP
    /// therefore treats the transaction as finished, and the outcome reaches the buyer only through
    /// CompletePurchase.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) 
    {
        if(args.purchasedProduct == null)
        {
            Debug.LogError("Service: attempted to process purchase with unknown product!");
            CompletePurchase(PurchaseResult.Failure);
            return PurchaseProcessingResult.Complete;
        }
        
        if(string.IsNullOrEmpty(args.purchasedProduct.receipt)) 
        {
            Debug.LogError("Service: attempted to process purchase with no receipt!");
            CompletePurchase(PurchaseResult.Failure);
            return PurchaseProcessingResult.Complete;
        }
        
        if (Log.level >= LogLevel.Info) Debug.Log("Service: processing IAP transaction: " + args.purchasedProduct.transactionID);

        // Parses the receipt as a Google Play receipt, whose nested Payload and json strings are
        // decoded by GooglePurchase and PayloadData.
        var googlePurchase = GooglePurchase.FromJson(args.purchasedProduct.receipt);
        var currencyCode = args.purchasedProduct.metadata.isoCurrencyCode;
        // Converts the price to hundredths and truncates it. For example, 4.99 becomes 499 and
        // 0.99 becomes 99, and this value is sent both to analytics and to PlayFab.
        var purchasePrice = (int)(args.purchasedProduct.metadata.localizedPrice*100);
        
        analyticsService.OnBuyCoinsPackViaGooglePlay(currencyCode, purchasePrice, args.purchasedProduct.definition.id, googlePurchase.PayloadData.json, googlePurchase.PayloadData.signature);

        var request = new ValidateGooglePlayPurchaseRequest
        {
            CurrencyCode = currencyCode,
            PurchasePrice = (uint)purchasePrice,
            ReceiptJson = googlePurchase.PayloadData.json,
            Signature = googlePurchase.PayloadData.signature
        };

        // Only PlayFab's validation decides between Success and Failure. Coins are added locally
        // in BuyCoins' wrapped callback, and only on Success.
        PlayFabClientAPI.ValidateGooglePlayPurchase(request, _ =>
        {
            CompletePurchase(PurchaseResult.Success);
        }, error =>
        {
            HandleError("validate_purchase", error);
            CompletePurchase(PurchaseResult.Failure);
        });

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// A user cancel is reported as Canceled without an error log. Every other reason is logged and
    /// reported as Failure.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason error) 
    {
        if (error != PurchaseFailureReason.UserCancelled) 
        {
            HandleError("purchase_failed", error.ToString());
            CompletePurchase(PurchaseResult.Failure);
        } 
        else 
        {
            CompletePurchase(PurchaseResult.Canceled);
        }
    }
    #endregion

    #region Group of methods for common actions
    /// <summary>
    /// Null or empty fails at once; otherwise the trimmed length must be 3 to 12. For example, "
    /// ab  " trims to length 2 and fails, and a 12-character name passes.
    /// </summary>
    public bool IsValidNickname(string nickname)
    {
        if(string.IsNullOrEmpty(nickname)) return false;
        var name = nickname.Trim();
        return name.Length >= MinNicknameLength && name.Length <= MaxNicknameLength;
    }

    /// <summary>
    /// Does not validate the nickname itself. The trimmed name is applied locally and announced
    /// before the server call. A failure is only logged and the local name is not reverted.
    /// </summary>
    public void SetNickname(string nickname) 
    {
        if(Log.level >= LogLevel.Info) Debug.LogFormat("Service: set nickname '{0}'", nickname);
        if(CheckIfNotReady()) return;

        profile.Nickname = nickname.Trim();
        NicknameChanged?.Invoke();

        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "setNickname",
            FunctionParameter = new
            {
                nickname = profile.Nickname
            }
        };

        PlayFabClientAPI.ExecuteCloudScript(request, null, error =>
        {
            HandleError("set_nickname", error);
        });
    }

    /// <summary>
    /// Returns without changes when no charge remains. Otherwise it decrements locally, raises
    /// ChargesChanged and reports the remaining count, then lets the server result correct the
    /// count through SyncChargesBy.
    /// </summary>
    public void ConsumeRespawnCharge() 
    {
        if(Log.level >= LogLevel.Info) Debug.Log("Service: consume respawn charge");
        if(CheckIfNotReady()) return;

        if(profile.RespawnCharge <= 0) return;

        profile.RespawnCharge -= 1;
        ChargesChanged?.Invoke();

        analyticsService.OnUsedRespawn(profile.RespawnCharge);

        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "consumeCharge",
            FunctionParameter = new
            {
                type = "respawn",
                amount = 1
            }
        };

        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            // FunctionResult must be a JsonObject holding both charge counts, because
            // SyncChargesBy reads them without checks.
            SyncChargesBy(result.FunctionResult as JsonObject);
        }, error =>
        {
            HandleError("consume_charge", error);
        });
    }

    /// <summary>
    /// Same flow as the respawn charge, with the ability converted for analytics.
    /// </summary>
    public void ConsumeAbilityCharge(Ability ability) 
    {
        if(Log.level >= LogLevel.Info) Debug.Log("Service: consume ability charge");
        if (CheckIfNotReady()) return;

        if(profile.AbilityCharge <= 0) return;

        profile.AbilityCharge -= 1;
        ChargesChanged?.Invoke();

        analyticsService.OnUsedAbility(profile.AbilityCharge, ability.ToAnalytics());

        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "consumeCharge",
            FunctionParameter = new
            {
                type = "ability",
                amount = 1
            }
        };

        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            SyncChargesBy(result.FunctionResult as JsonObject);
        }, error =>
        {
            HandleError("consume_charge", error);
        });
    }
    
    /// <summary>
    /// Adds the configured amounts locally before the server call. Analytics records the reward
    /// only after the script succeeds, and the server's counts then replace the local ones when
    /// they differ.
    /// </summary>
    public void GiveVideoAdReward()
    {
        if (Log.level >= LogLevel.Info) Debug.Log("Service: give video ad reward");
        if(CheckIfNotReady()) return;
        
        profile.RespawnCharge += videoAdData.reward.respawnCharge;
        profile.AbilityCharge += videoAdData.reward.abilityCharge;
        ChargesChanged?.Invoke();
        
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "giveVideoAdReward"
        };

        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            analyticsService.OnVideoAdReward(videoAdData.reward.respawnCharge, videoAdData.reward.abilityCharge);
            SyncChargesBy(result.FunctionResult as JsonObject);
        }, error =>
        {
            HandleError("give_video_ad_reward", error);
        });
    }
    
    /// <summary>
    /// Server counts are the final values, but ChargesChanged is raised only on a difference, so a
    /// local change the server confirmed is not announced twice. For example, local respawn 4 with
    /// server 4 gives no event, while server 5 sets 5 and raises it.
    /// </summary>
    private void SyncChargesBy(JsonObject data)
    {
        var respawnCharge = Convert.ToInt32(data["respawnCharge"]);
        var abilityCharge = Convert.ToInt32(data["abilityCharge"]);

        var hasChanged = respawnCharge != profile.RespawnCharge || abilityCharge != profile.AbilityCharge;
        if (hasChanged)
        {
            profile.RespawnCharge = respawnCharge;
            profile.AbilityCharge = abilityCharge;
            ChargesChanged?.Invoke();
        }

        if (Log.level >= LogLevel.Verbose) Debug.LogFormat("Service: sync charges; hasChanged={0}", hasChanged);
    }
    
    /// <summary>
    /// Each lookup throws KeyNotFoundException for an unknown name. The At variants use the order
    /// of the economy arrays and throw for an index outside them.
    /// </summary>
    public CoinsPack GetCoinsPack(string packName)
    {
        return coinsPacksByName[packName];
    }
    
    public CoinsPack GetCoinsPackAt(int index)
    {
        return coinsPacksByName[economyData.coinsPacks[index]];
    }
    
    public ChargesPack GetChargesPack(string packName)
    {
        return chargesPacksByName[packName];
    }

    public ChargesPack GetChargesPackAt(int index)
    {
        return chargesPacksByName[economyData.chargesPacks[index]];
    }

    /// <summary>
    /// Checks readiness, the purchaser and the product's availability, then stores a wrapped
    /// callback and starts the store purchase. The result returns through ProcessPurchase or
    /// OnPurchaseFailed. On Success, the pack total is added to the local coins and
    /// HasRealMoneyPayment is set, without reloading the inventory.
    /// </summary>
    public void BuyCoins(string packName, Action<PurchaseResult> callback) 
    {
        if(Log.level >= LogLevel.Info) Debug.LogFormat("Service: buy coins '{0}'", packName);
        if(CheckIfNotReady())
        {
            callback(PurchaseResult.Failure);
            return;
        }

        if (PurchaserInitialized)
        {
            var product = storeController.products.WithID(packName);
            if (product != null && product.availableToPurchase)
            {
                // A second BuyCoins before the first completes replaces this callback, so only the
                // latest caller is notified.
                purchaseCallback = result =>
                {
                    if (result == PurchaseResult.Success)
                    {
                        var coinsPack = coinsPacksByName[packName];
                        profile.Coins += coinsPack.total;
                        profile.HasRealMoneyPayment = true;
                        analyticsService.OnBuyCoinsPack(packName, coinsPack.total);
                        CoinsChanged?.Invoke();
                    }

                    callback(result);
                };

                storeController.InitiatePurchase(product);
            }
            else
            {
                Debug.LogError("Service: not purchasing product, either is not found or is not available for purchase!");
                callback(PurchaseResult.Failure);
            }
        }
        else
        {
            Debug.LogError("Service: unity purchasing not initialized!");
            callback(PurchaseResult.Failure);
        }
    }

    /// <summary>
    /// Clearing the field before invoking lets the callback start a new purchase without it being
    /// wiped. With no pending purchase, this does nothing.
    /// </summary>
    private void CompletePurchase(PurchaseResult result)
    {
        var callback = purchaseCallback;
        purchaseCallback = null;
        callback?.Invoke(result);
    }

    /// <summary>
    /// After checking that the pack is known, runs PlayFab's three-step purchase: StartPurchase,
    /// then PayForPurchase, then ConfirmPurchase. Each step's failure reports Failure. The coin
    /// balance is not checked locally.
    /// </summary>
    public void BuyCharges(string packName, Action<PurchaseResult> callback)
    {
        if(Log.level >= LogLevel.Info) Debug.LogFormat("Service: buy charges '{0}'", packName);
        if(CheckIfNotReady())
        {
            callback(PurchaseResult.Failure);
            return;
        }
        
        if (!chargesPacksByName.ContainsKey(packName))
        {
            Debug.LogErrorFormat("Service: charges package '{0}' not found!", packName);
            callback(PurchaseResult.Failure);
            return;
        }
        
        Charges_StartPurchase(packName, callback);
    }
    
    private void Charges_StartPurchase(string itemId, Action<PurchaseResult> callback)
    {
        var request = new StartPurchaseRequest
        {
            CatalogVersion = "Charges Packs",
            StoreId = economyData.chargesStore,
            Items = new List<ItemPurchaseRequest>
            {
                new ItemPurchaseRequest
                {
                    ItemId = itemId,
                    Quantity = 1
                }
            }
        };

        PlayFabClientAPI.StartPurchase(request, result =>
        {
            // Picks the provider of the first payment option priced in CurrencyId. If none
            // matches, an empty provider name is passed on to PayForPurchase.
            var providerName = string.Empty;
            
            foreach (var paymentOption in result.PaymentOptions)
            {
                if (paymentOption.Currency == CurrencyId)
                {
                    providerName = paymentOption.ProviderName;
                    break;
                }
            }
            
            Charges_PayForPurchase(result.OrderId, CurrencyId, providerName, callback);
        }, error =>
        {
            HandleError("charges_start_purchase", error);
            callback(PurchaseResult.Failure);
        });
    }
    
    private void Charges_PayForPurchase(string orderId, string currency, string providerName, Action<PurchaseResult> callback)
    {
        var request = new PayForPurchaseRequest
        {
            OrderId = orderId,
            Currency = currency,
            ProviderName = providerName
        };
        
        PlayFabClientAPI.PayForPurchase(request, result =>
        {
            Charges_ConfirmPurchase(result.OrderId, callback);
        }, error =>
        {
            HandleError("charges_pay_for_purchase", error);
            callback(PurchaseResult.Failure);
        });
    }
    
    private void Charges_ConfirmPurchase(string orderId, Action<PurchaseResult> callback)
    {
        var request = new ConfirmPurchaseRequest
        {
            OrderId = orderId
        };
        
        PlayFabClientAPI.ConfirmPurchase(request, result =>
        {
            // StartPurchase requested exactly one item, so the first confirmed item is that pack.
            // Its coin price from the store listing is taken off locally and its charges are
            // added.
            var packName = result.Items[0].ItemId;
            var chargesPack = chargesPacksByName[packName];

            profile.Coins -= chargesPack.coinsPrice;
            profile.RespawnCharge += chargesPack.respawnCharge;
            profile.AbilityCharge += chargesPack.abilityCharge;
            analyticsService.OnBuyChargesPack(packName, chargesPack.respawnCharge, chargesPack.abilityCharge);
            CoinsChanged?.Invoke();
            ChargesChanged?.Invoke();
            
            callback(PurchaseResult.Success);
        }, error =>
        {
            HandleError("charges_confirm_purchase", error);
            callback(PurchaseResult.Failure);
        });
    }
    
    /// <summary>
    /// Reads profile directly, so player data must be loaded first. Moving to Rated from MvpScreen
    /// or BestPlayer reports that earlier phase to analytics. The local phase changes before the
    /// server call, and a server failure is only logged.
    /// </summary>
    public void SetRateAppPhase(RateAppPhase phase)
    {
        if (phase == RateAppPhase.Rated)
        {
            var previousPhase = profile.RateAppPhase;

            if(previousPhase == RateAppPhase.MvpScreen) analyticsService.OnRateApp(RateAppPhase.MvpScreen.ToString());
            else if(previousPhase == RateAppPhase.BestPlayer) analyticsService.OnRateApp(RateAppPhase.BestPlayer.ToString());
        }
        
        profile.RateAppPhase = phase;

        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "setRateAppPhase",
            FunctionParameter = new
            {
                phase = phase.ToString()
            }
        };

        PlayFabClientAPI.ExecuteCloudScript(request, null, error =>
        {
            HandleError("set_rate_app_phase", error);
        });
    }
    #endregion

    /// <summary>
    /// Logs and returns true when not logged in; callers stop and report failure on true.
    /// </summary>
    private bool CheckIfNotLoggedIn()
    {
        if (!loggedIn)
        {
            Debug.LogError("Service: game service is not logged in!");
            return true;
        }
        return false;   
    }
    
    /// <summary>
    /// Same pattern as CheckIfNotLoggedIn, but requires login and both game and player data to be
    /// loaded.
    /// </summary>
    private bool CheckIfNotReady()
    {
        if (!IsReady)
        {
            Debug.LogError("Service: game service is not ready to use!");
            return true;    
        }
        return false;
    }

    /// <summary>
    /// Turns a PlayFab error into its generated report text. Both overloads only log and do not
    /// change state.
    /// </summary>
    private void HandleError(string scope, PlayFabError error)
    {
        HandleError(scope, error.GenerateErrorReport());
    }
    
    private void HandleError(string scope, string message)
    {
        var formattedMessage = string.Format("Service-'{0}': {1}", scope, message);
        Debug.LogError(formattedMessage);
    }
    
    /// <summary>
    /// Filled from the "economy" title data by JsonWrapper, so the field names must match the JSON
    /// keys.
    /// </summary>
    public class EconomyData
    {
        public string chargesStore;
        public string[] coinsPacks;
        public string[] chargesPacks;
    }

    /// <summary>
    /// Filled from the "videoAd" title data. Its nested reward amounts are added to the charges in
    /// GiveVideoAdReward.
    /// </summary>
    public class VideoAdData
    {
        public VideoAdReward reward;

        public class VideoAdReward
        {
            public int respawnCharge;
            public int abilityCharge;
        }
    }
    
    /// <summary>
    /// Filled by JsonUtility from the inner json string of a Google receipt, so field names must
    /// match that JSON exactly.
    /// </summary>
    public class JsonData
    {
        public string orderId;
        public string packageName;
        public string productId;
        public long purchaseTime;
        public int purchaseState;
        public string purchaseToken;
    }
    
    /// <summary>
    /// The receipt's Payload is itself JSON holding json and signature. FromJson parses it, then
    /// parses the json string again into JsonData.
    /// </summary>
    public class PayloadData
    {
        public JsonData JsonData;
        public string signature;
        public string json;

        public static PayloadData FromJson(string json)
        {
            var data = JsonUtility.FromJson<PayloadData>(json);
            data.JsonData = JsonUtility.FromJson<JsonData>(data.json);
            return data;
        }
    }
    
    /// <summary>
    /// Outer Unity IAP receipt layout. FromJson decodes it in three steps: the receipt, then its
    /// Payload string, then the json string inside that payload.
    /// </summary>
    public class GooglePurchase
    {
        public PayloadData PayloadData;
        public string Store;
        public string TransactionID;
        public string Payload;
        
        public static GooglePurchase FromJson(string json)
        {
            var data = JsonUtility.FromJson<GooglePurchase>(json);
            data.PayloadData = PayloadData.FromJson(data.Payload);
            return data;
        }
    }
    
    /// <summary>
    /// Coins and both charge counts are kept in ObscuredInt from the anti-cheat library and
    /// converted implicitly in the accessors, so memory does not hold the plain numbers while
    /// callers still see int.
    /// </summary>
    public class PlayerProfile : IPlayerProfile
    {
        public string Id { get; set; }
        public bool IsNewPlayer { get; set; }
        public string Nickname { get; set; }

        private ObscuredInt coins;
        public int Coins
        {
            get => coins;
            set => coins = value;
        }

        public string Avatar { get; set; }
        public string Skin { get; set; }
        public string Pose { get; set; }
        public string Weapon { get; set; }

        private ObscuredInt respawnCharge;
        public int RespawnCharge
        {
            get => respawnCharge;
            set => respawnCharge = value;
        }

        private ObscuredInt abilityCharge;
        public int AbilityCharge
        {
            get => abilityCharge;
            set => abilityCharge = value;
        }

        public bool HasRealMoneyPayment { get; set; }
        public RateAppPhase RateAppPhase { get; set; }
    }
}
