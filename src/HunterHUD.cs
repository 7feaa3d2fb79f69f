/*
 * Updates the hunter's own overlay: health and ammo as text plus a bar filled to current over max,
 * a capped charge count, and an ability panel that replaces the charge display while a cooldown
 * runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class HunterHUD : MonoBehaviour
{
	#region Inspector variables

	[SerializeField] private RectTransform aim;

	[Space]
	[SerializeField] private Text healthText;
	[SerializeField] private Image healthBar;

	[Space]
	[SerializeField] private Text ammoText;
	[SerializeField] private Image ammoBar;

	[Space]
	[SerializeField] private GameObject charge;
	[SerializeField] private Text chargeText;

	[SerializeField] private GameObject abilityCooldown;
	[SerializeField] private Text abilityCooldownText;
	[SerializeField] private Image abilityCooldownBar;
	#endregion

	#region Public Properties

	public RectTransform Aim { get { return aim; } }

	#endregion

	#region Public Methods

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void DisplayHealth(int current, int max)
	{
		healthText.text = current.ToString();

		healthBar.fillAmount = (float)current / (float)max;
	}

	public void DisplayAmmo(int current, int max)
	{
		ammoText.text = current + "/" + max;

		ammoBar.fillAmount = (float)current / (float)max;
	}

	public void DisplayCharge(int count)
	{
		// Capped so the text stays at two digits, so 150 shows as 99.
		if (count >= 100)
		{
			count = 99;
		}

		chargeText.text = count.ToString();
	}

	public void DisplayAbilityCooldown(float current, float max)
	{
		// At zero or below the cooldown is over and the charge display returns; otherwise 2.3
		// seconds left of 10 shows "3" with the bar at 0.23.
		if (current <= 0)
		{
			charge.SetActive(true);
			abilityCooldown.SetActive(false);
		}
		else
		{
			charge.SetActive(false);
			abilityCooldown.SetActive(true);

			abilityCooldownText.text = Mathf.Ceil(current).ToString();

			abilityCooldownBar.fillAmount = current / max;
		}
	}

	#endregion
}
