/*
 * Fills and shows the MVP screen at the end of a match, counts likes while it is open and shows
 * the remaining time; RoomClient drives it and reaches the banner through RateAppBanner.
 */
using UnityEngine;
using UnityEngine.UI;

public class MvpScreen : MonoBehaviour
{
	[SerializeField] private Text nickname;
	[SerializeField] private GameObject youWon;
	[SerializeField] private Text likes;
	[SerializeField] private Text countdown;
	[SerializeField] private RateAppBanner rateAppBanner;

	private int likesCount;

	public RateAppBanner RateAppBanner { get { return rateAppBanner; } }

	public void ShowMvp(MvpInfo info, bool localPlayerWon)
	{
		nickname.text = info.nickname;
		youWon.SetActive(localPlayerWon);

		// The like count restarts at 0 each time the screen is shown.
		likesCount = 0;
		likes.text = likesCount.ToString();

		// RoomClient shows the banner after this when the player may rate.
		rateAppBanner.Close();
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void OnPlayerGotLike()
	{
		likesCount++;
		likes.text = likesCount.ToString();
	}

	public void DisplayCountdown(float seconds)
	{
		// 2.3 seconds shows 3, and a time below -1 shows 0.
		countdown.text = Mathf.Max(0, Mathf.Ceil(seconds)).ToString();
	}
}
