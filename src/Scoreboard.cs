/*
 * Keeps one row per player ID in a dictionary. Rows are made from a template, moved under the
 * hunters or props list by the player's Team property, and ordered by score within that list.
 * Joins and round begins both go through Place, which re-reads the team and the "SC" property.
 * Score changes re-sort only the list the row is in.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One row per player in the game, under the list of the player's team, best score first.
/// </summary>
public class Scoreboard : MonoBehaviour
{
	[SerializeField] private ScoreboardRow rowTemplate;
	[SerializeField] private Transform huntersList;
	[SerializeField] private Transform propsList;

	private readonly Dictionary<int, ScoreboardRow> rows = new Dictionary<int, ScoreboardRow>();

	public void OnGameStarted()
	{
		foreach (var player in PhotonNetwork.playerList)
		{
			// A player with no Team property counts as a spectator here and gets no row.
			if (player.Get(PlayerProps.Team, Team.Spectators) != Team.Spectators)
			{
				OnPlayerJoinToGame(player);
			}
		}
	}

	public void OnPlayerJoinToGame(PhotonPlayer player)
	{
		ScoreboardRow row;
		// A player who already has a row reuses it, so a repeated join makes no duplicate.
		if (!rows.TryGetValue(player.ID, out row))
		{
			// The hunters list is only a starting parent; Place moves the row to the right list
			// right after.
			row = Instantiate(rowTemplate, huntersList);
			row.gameObject.SetActive(true);
			rows.Add(player.ID, row);
		}

		row.DisplayPlayer(player);
		// The alive mark follows the IsAlive property and is false when that property is missing.
		row.DisplayAlive(player.Get(PlayerProps.IsAlive, false));
		Place(row);
	}

	public void OnPlayerLeftGame(PhotonPlayer player)
	{
		ScoreboardRow row;
		if (rows.TryGetValue(player.ID, out row))
		{
			// The row leaves the dictionary first, so later Sort calls ignore it even while its
			// object still exists.
			rows.Remove(player.ID);
			Destroy(row.gameObject);
		}
	}

	public void OnPlayerDied(PhotonPlayer player)
	{
		ScoreboardRow row;
		if (rows.TryGetValue(player.ID, out row))
		{
			row.DisplayAlive(false);
		}
	}

	public void OnPlayerRespawned(PhotonPlayer player)
	{
		ScoreboardRow row;
		if (rows.TryGetValue(player.ID, out row))
		{
			row.DisplayAlive(true);
		}
	}

	/// <summary>
	/// Teams may have been swapped or balanced before a round, so every row is placed again.
	/// </summary>
	public void OnRoundBegin()
	{
		foreach (var row in rows.Values)
		{
			// Every row is marked alive here without reading IsAlive, unlike a join.
			row.DisplayAlive(true);
			Place(row);
		}
	}

	public void OnPlayerScoreChanged(PhotonPlayer player, int score)
	{
		ScoreboardRow row;
		if (rows.TryGetValue(player.ID, out row))
		{
			row.DisplayScore(score);
			// Only the row's own list is re-sorted, since a score change does not move a player to
			// the other team.
			Sort(row.transform.parent);
		}
	}

	private void Place(ScoreboardRow row)
	{
		// Any team other than Hunters, including a missing team, puts the row in the props list.
		var list = row.Player.Get(PlayerProps.Team, Team.Spectators) == Team.Hunters ? huntersList : propsList;
		// With worldPositionStays false, the row keeps the local layout of the template.
		row.transform.SetParent(list, false);
		// The score comes from the "SC" property, and 0 when it is missing, so rows placed again
		// show the current score.
		row.DisplayScore(row.Player.Get("SC", 0));
		Sort(list);
	}

	private void Sort(Transform list)
	{
		// Only rows under this list are ordered; LINQ's sort is stable, so equal scores keep the
		// order in which the dictionary yields them.
		var sorted = rows.Values.Where(r => r.transform.parent == list).OrderByDescending(r => r.Score).ToList();
		foreach (var row in sorted)
		{
			// Moving each row to the end in descending order leaves the best score first: scores
			// 5, 9, 2 end as 9, 5, 2, after any other children of the list.
			row.transform.SetAsLastSibling();
		}
	}
}
