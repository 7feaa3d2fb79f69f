/*
 * Shows the profile's coin count, either as a bare number or through a localized template,
 * refreshed on enable and on every CoinsChanged event until disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinsBalance : MonoBehaviour
{
    [SerializeField] private Text coinsText;
    [SerializeField] private Color coinsColor;
    [SerializeField] private string stringId;

    private void OnEnable()
    {
        DisplayCoins();
        Game.My.Service.CoinsChanged += DisplayCoins;
    }

    private void OnDisable()
    {
        Game.My.Service.CoinsChanged -= DisplayCoins;
    }

    private void DisplayCoins()
    {
        DisplayCoins(Game.My.Service.Profile.Coins);
    }

    private void DisplayCoins(int coins)
    {
        if (string.IsNullOrEmpty(stringId)) {
            coinsText.text = coins.ToString();
        } else {
            // The template gets the color as hex under "coins_color" and the count under "coins".
            coinsText.text = Locale.GetString(stringId, "coins_color", coinsColor.ToHex(), "coins", coins.ToString());
        }
    }
}
