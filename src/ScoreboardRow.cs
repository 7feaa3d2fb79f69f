/*
 * One scoreboard line. It remembers its player and the score it shows so Scoreboard can re-read
 * the team and sort by Score, and it toggles the dead and local-player marks.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreboardRow : MonoBehaviour
{
	[SerializeField] private Text nickname;
	[SerializeField] private Text score;
	[SerializeField] private GameObject deadMark;
	[SerializeField] private GameObject localMark;

	public PhotonPlayer Player { get; private set; }
	public int Score { get; private set; }

	public void DisplayPlayer(PhotonPlayer player)
	{
		Player = player;
		nickname.text = player.NickName;
		localMark.SetActive(player.IsLocal);
	}

	public void DisplayScore(int value)
	{
		Score = value;
		score.text = value.ToString();
	}

	public void DisplayAlive(bool alive)
	{
		deadMark.SetActive(!alive);
	}
}
