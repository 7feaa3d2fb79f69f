/*
 * Shows a localized overtime message with the remaining seconds, then hides its own object
 * showTime seconds of real time later.
 */
using UnityEngine;
using UnityEngine.UI;

public class OvertimeText : MonoBehaviour
{
	[SerializeField] private Text text;
	[SerializeField] private string stringId;
	[SerializeField] private float showTime = 3f;

	private float hideTime;

	private void Update()
	{
		// Unscaled time keeps the hiding on schedule when the game is paused or slowed, and
		// hideTime starts at 0, so an object left active in the scene hides itself on its first
		// Update.
		if (Time.unscaledTime >= hideTime)
		{
			gameObject.SetActive(false);
		}
	}

	public void Display(float seconds)
	{
		// The seconds are rounded up, so 12.2 shows as 13.
		text.text = Locale.GetString(stringId, "seconds", Mathf.Ceil(seconds).ToString());
		hideTime = Time.unscaledTime + showTime;
		gameObject.SetActive(true);
	}
}
