/*
 * Runs a coins shop: Start fills each pack item by index with price, total coins and, for packs
 * with a bonus, a localized header, and buying shows a blocking purchasing screen until the
 * service's callback arrives. The window can record the object that opened it and reactivates that
 * object when it closes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable]
public class BuyCoinsPackEvent : UnityEvent<string> { }

public class CoinsPackItem : MonoBehaviour
{
    public Text header;
    public Text coins;
    public Text price;
    public BuyCoinsPackEvent onBuyCoinsPack;

    public string PackName { get; set; }

    public void OnBuy()
    {
        onBuyCoinsPack.Invoke(PackName);
    }
}

public class CoinsShopWindow : MonoBehaviour
{
    [SerializeField] private GameObject purchasingScreen;
    [SerializeField] private Color bonusColor;
    [SerializeField] private string headerStringId;
    [SerializeField] private CoinsPackItem[] coinsPacksItems;

    public GameObject ComeFrom { get; set; }

    private void Start()
    {
        var gameService = Game.My.Service;
        for (int i = 0; i < coinsPacksItems.Length; i++) {
            // Init coins pack content
            var pack = gameService.GetCoinsPackAt(i);
            coinsPacksItems[i].PackName = pack.name;
            coinsPacksItems[i].price.text = pack.localizedPrice;

            // Set pack header (caption about bonus)
            coinsPacksItems[i].coins.text = pack.total.ToString();
            // Packs without a bonus keep the header text from the prefab; for coins 1000 with
            // bonus 200 the template receives "1000" and "200", while the coins field shows the
            // total.
            if (pack.bonus > 0) {
                coinsPacksItems[i].header.text = Locale.GetString(headerStringId, "coins", pack.coins.ToString(), "bonus_color", bonusColor.ToHex(), "bonus", pack.bonus.ToString());
            }
        }
    }

    private void OnDisable()
    {
        // Show origin window
        if (ComeFrom != null) {
            ComeFrom.SetActive(true);
        }
        // Cleared so a later close without a new origin reopens nothing.
        ComeFrom = null;
    }

    // Called by On Buy Coins Pack event of coins packs item
    public void OnBuyCoins(string packName)
    {
        purchasingScreen.SetActive(true);

        Game.My.Service.BuyCoins(packName, (result) => {
            // Other results only hide the screen.
            purchasingScreen.SetActive(false);
            if (result == PurchaseResult.Success) {
                UIAudio.Instance.PlayPurchase();
            } else if (result == PurchaseResult.Failure) {
                GameWatcher.Instance.ReportPurchaseFailed();
            }
        });
    }
}
