/*
 * Extends HunterHUD with three taunt panels (idle, silenced, taunted), of which SetTauntState
 * keeps just one active. The silenced and taunted panels each carry a countdown text and a fill
 * bar. Callers refresh these separately from choosing the panel, so picking a state does not reset
 * its countdown.
 */
using UnityEngine;
using UnityEngine.UI;

// The hunter's HUD (aim, health, charge, ability cooldown) with the taunt states.
public class PropHUD : HunterHUD
{
	#region Inspector variables

	[SerializeField] private GameObject tauntIdle;
	[SerializeField] private GameObject silenced;
	[SerializeField] private Text silenceCountdownText;
	[SerializeField] private Image silenceCountdownBar;
	[SerializeField] private GameObject taunted;
	[SerializeField] private Text tauntCountdownText;
	[SerializeField] private Image tauntCountdownBar;
	#endregion

	#region Public Methods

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
		// Ceil keeps the number above zero until the time is out: 2.3 shows 3, and 0.1 shows 1.
		silenceCountdownText.text = Mathf.Ceil(current).ToString();
		// With current 2.3 of duration 5 the bar is 0.46 full, so it drains as current counts
		// down.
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
