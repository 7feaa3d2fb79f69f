using UnityEngine;
using UnityEngine.UI;

public class PropHUD : MonoBehaviour
{
	#region Inspector variables

	[SerializeField] private RectTransform aim;

	[Space]
	[SerializeField] private Text healthText;
	[SerializeField] private Image healthBar;

	[Space]
	[SerializeField] private GameObject charge;
	[SerializeField] private Text chargeText;

	[SerializeField] private GameObject abilityCooldown;
	[SerializeField] private Text abilityCooldownText;
	[SerializeField] private Image abilityCooldownBar;

	[Space]
	[SerializeField] private GameObject tauntIdle;
	[SerializeField] private GameObject silenced;
	[SerializeField] private Text silenceCountdownText;
	[SerializeField] private Image silenceCountdownBar;
	[SerializeField] private GameObject taunted;
	[SerializeField] private Text tauntCountdownText;
	[SerializeField] private Image tauntCountdownBar;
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

	public void DisplayCharge(int cout)
	{
		if (cout >= 100)
		{
			cout = 99;
		}

		chargeText.text = cout.ToString();
	}

	public void DisplayAbilityCooldown(float current, float max)
	{
		// As in HunterHUD: the charge counter while ready, the rounded-up cooldown otherwise.
		charge.SetActive(current <= 0);
		abilityCooldown.SetActive(current > 0);

		if (current > 0)
		{
			abilityCooldownText.text = Mathf.Ceil(current).ToString();
			abilityCooldownBar.fillAmount = current / max;
		}
	}

	public void DisplayTauntIdle()
	{
		SetTauntState(tauntIdle);
	}

	public void DisplaySilencedState()
	{
		SetTauntState(silenced);
	}

	public void DisplaySilenceCountdown(float current, float duration)
	{
		silenceCountdownText.text = Mathf.Ceil(current).ToString();
		silenceCountdownBar.fillAmount = current / duration;
	}

	public void DisplayTauntedState()
	{
		SetTauntState(taunted);
	}

	public void DisplayTauntCountdown(float current, float duration)
	{
		tauntCountdownText.text = Mathf.Ceil(current).ToString();
		tauntCountdownBar.fillAmount = current / duration;
	}

	#endregion

	#region Private

	// Exactly one of the three taunt panels is shown.
	private void SetTauntState(GameObject state)
	{
		tauntIdle.SetActive(state == tauntIdle);
		silenced.SetActive(state == silenced);
		taunted.SetActive(state == taunted);
	}

	#endregion
}
