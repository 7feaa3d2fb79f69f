/*
 * Runs a charges shop: Start fills each pack item from the game service's pack list by index, and
 * the window handles coin purchases of packs and free charges earned by watching a rewarded video.
 * A purchase is refused up front when coins fall short; otherwise a blocking purchasing screen
 * stays up until the service's callback reports the result. Free charges are unavailable to the
 * master client while inside a room, and the not-available panel reflects that each time the
 * window is enabled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

[System.Serializable]
public class BuyChargesPackEvent : UnityEvent<string> { }

public class ChargesPackItem : MonoBehaviour
{
    public Text charge;
    public Text coins;
    public BuyChargesPackEvent onBuyChargesPack;

    /// <summary>
    /// Set by ChargesShopWindow.Start from the pack at the same index, and passed as the event
    /// argument on buy.
    /// </summary>
    public string PackName { get; set; }

    public void OnBuy()
    {
        onBuyChargesPack.Invoke(PackName);
    }
}

public class ChargesShopWindow : MonoBehaviour
{
    [SerializeField] private GameObject purchasingScreen;

    [SerializeField] private Text freeRespawnText;
    [SerializeField] private Text freeAbilityText;

    [SerializeField] private GameObject notAvailablePanel;

    [SerializeField] private ChargesPackItem[] chargesPacksItems;

    [SerializeField] private UnityEvent onLackFunds;

    private void Start()
    {
        var gameService = Game.My.Service;

        // Init charges packs content
        for (int i = 0; i < chargesPacksItems.Length; i++) {
            var pack = gameService.GetChargesPackAt(i);
            chargesPacksItems[i].PackName = pack.name;

            // Set pack price
            chargesPacksItems[i].coins.text = pack.coinsPrice.ToString();

            // Set pack charges
            string chargeText = string.Empty;
            // Builds the charge label: respawn 3 and ability 2 gives "3 & 2", respawn 0 and
            // ability 5 gives "5", and both zero leave it empty.
            if (pack.respawnCharge > 0 && pack.abilityCharge > 0) {
                chargeText = pack.respawnCharge + " & " + pack.abilityCharge;
            } else if (pack.respawnCharge > 0) {
                chargeText = pack.respawnCharge.ToString();
            } else if (pack.abilityCharge > 0) {
                chargeText = pack.abilityCharge.ToString();
            }
            chargesPacksItems[i].charge.text = chargeText;
        }

        // Init free charge content
        freeRespawnText.text = gameService.VideoAdReward.respawnCharge.ToString();
        freeAbilityText.text = gameService.VideoAdReward.abilityCharge.ToString();
    }

    private void OnEnable()
    {
        // Checked on each enable, so the panel follows whether the player is master client in a
        // room at that moment.
        notAvailablePanel.SetActive(!CanGetFreeCharges());
    }

    public void OnBuyCharges(string packName)
    {
        if (!HasFundsToBuyCharges(packName)) {
            onLackFunds.Invoke();
            return;
        }

        purchasingScreen.SetActive(true);

        Game.My.Service.BuyCharges(packName, (result) => {
            // Any result other than Success or Failure only hides the screen.
            purchasingScreen.SetActive(false);
            if (result == PurchaseResult.Success) {
                UIAudio.Instance.PlayPurchase();
            } else if (result == PurchaseResult.Failure) {
                GameWatcher.Instance.ReportPurchaseFailed();
            }
        });
    }

    public void OnGetFreeCharges()
    {
        if (!CanGetFreeCharges()) {
            return;
        }

        // To show video ad
        Game.My.Advertisement.PlayRewardedVideo(delegate (bool rewarded) {
            if (rewarded) {
                Game.My.Service.GiveVideoAdReward();
                UIAudio.Instance.PlayPurchase();
            }
        });
    }

    private bool CanGetFreeCharges()
    {
        if (Game.My.Multiplayer.InsideRoom && Game.My.Multiplayer.LocalPlayer.IsMasterClient) {
            return false;
        }
        return true;
    }

    private bool HasFundsToBuyCharges(string packName)
    {
        // To check if player has enough coins to buy charges
        var gameService = Game.My.Service;
        var pack = gameService.GetChargesPack(packName);

        return gameService.Profile.Coins >= pack.coinsPrice;
    }
}
