/*
 * Shows the profile's respawn and ability charge counts in two text fields, refreshing once when
 * enabled and again on every ChargesChanged event until disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChargesBalance : MonoBehaviour
{
    [SerializeField] private Text respawnChargeText;
    [SerializeField] private Text abilityChargeText;

    private void OnEnable()
    {
        // Draw the current values first, since the event only fires on later changes.
        DisplayCharges();
        Game.My.Service.ChargesChanged += DisplayCharges;
    }

    private void OnDisable()
    {
        Game.My.Service.ChargesChanged -= DisplayCharges;
    }

    private void DisplayCharges()
    {
        var profile = Game.My.Service.Profile;
        DisplayCharges(profile.RespawnCharge, profile.AbilityCharge);
    }

    private void DisplayCharges(int respawnCharge, int abilityCharge)
    {
        respawnChargeText.text = respawnCharge.ToString();
        abilityChargeText.text = abilityCharge.ToString();
    }
}
