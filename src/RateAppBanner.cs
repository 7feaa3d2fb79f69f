using UnityEngine;
using UnityEngine.UI;

public class RateAppBanner : MonoBehaviour
{
	[SerializeField] private Text message;
	[SerializeField] private string defaultStringId;
	[SerializeField] private string youAreBestStringId;

	public void ShowDefault()
	{
		Show(defaultStringId);
	}

	public void ShowYouAreBest()
	{
		Show(youAreBestStringId);
	}

	// Event of the close button; the rate button calls RoomClient.OnRateApp and this.
	public void Close()
	{
		gameObject.SetActive(false);
	}

	private void Show(string stringId)
	{
		message.text = Locale.GetString(stringId);
		gameObject.SetActive(true);
	}
}
