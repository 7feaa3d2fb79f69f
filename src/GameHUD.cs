/*
 * Drives the round overlay: shows or hides itself, writes the round timer either as a plain
 * seconds count or as a minutes:seconds clock, passes overtime to an OvertimeText, and shows at
 * most one winner banner.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameHUD : MonoBehaviour
{
	[SerializeField] private Text roundTime;
	[SerializeField] private OvertimeText overtime;

	[Space]
	[SerializeField] private GameObject huntersWin;
	[SerializeField] private GameObject propsWin;
	[SerializeField] private GameObject nobodyWin;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void DisplayRoundTimeBegin(float secondsTotal)
	{
		// Rounded up and never below zero, so 4.2 seconds shows as 5.
		var seconds = Mathf.Max(0, Mathf.Ceil(secondsTotal));

		roundTime.text = seconds.ToString();
	}

	public void DisplayRoundTime(float secondsTotal)
	{
		// Rounding up then splitting gives 125.3 → 126 → 02:06; for -5.5, ceil gives -5, so 0
		// minutes and -5 seconds, clamped to 00:00.
		int seconds = (int)Mathf.Ceil(secondsTotal);

		int minutes = seconds / 60;
		int secs = seconds - (minutes * 60);
		minutes = Mathf.Max(0, minutes);
		secs = Mathf.Max(0, secs);

		roundTime.text = string.Format("{0:D2}:{1:D2}", minutes, secs);
	}

	public void DisplayOvertime(float secondsTotal)
	{
		overtime.Display(secondsTotal);
	}

	public void ShowWinner(Winner winner)
	{
		// Clearing first leaves at most one banner, and none for a value the switch does not list.
		huntersWin.SetActive(false);
		propsWin.SetActive(false);
		nobodyWin.SetActive(false);

		switch (winner)
		{
		case Winner.Hunters: huntersWin.SetActive(true); break;
		case Winner.Props: propsWin.SetActive(true); break;
		case Winner.Nobody: nobodyWin.SetActive(true); break;
		}
	}

	public void HideWinner()
	{
		huntersWin.SetActive(false);
		propsWin.SetActive(false);
		nobodyWin.SetActive(false);
	}
}
