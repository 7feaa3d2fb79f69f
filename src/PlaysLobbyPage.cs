using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The valid lobby rooms and the players total, refreshed while the page is shown.
/// </summary>
public class PlaysLobbyPage : MonoBehaviour
{
	[SerializeField] private Text playersTotal;
	[SerializeField] private Text roomTemplate;
	[SerializeField] private Transform roomList;
	[SerializeField] private string roomStringId;
	[SerializeField] private float refreshInterval = 2f;

	private IMultiplayerService multiplayer;
	private readonly List<Text> rooms = new List<Text>();
	private float nextRefreshTime;

	public IMultiplayerService Multiplayer
	{
		get { return multiplayer ?? Game.My.Multiplayer; }
		set { multiplayer = value; }
	}

	private void OnEnable()
	{
		nextRefreshTime = 0;
	}

	// The first refresh waits for Update, so a Multiplayer set in another Awake is used.
	private void Update()
	{
		if (Time.unscaledTime >= nextRefreshTime)
		{
			nextRefreshTime = Time.unscaledTime + refreshInterval;
			Refresh();
		}
	}

	private void Refresh()
	{
		playersTotal.text = Multiplayer.PlayerTotal.ToString();

		foreach (var room in rooms)
		{
			Destroy(room.gameObject);
		}
		rooms.Clear();

		foreach (var info in Multiplayer.LobbyRooms)
		{
			if (!RoomUtility.IsRoomValid(info))
			{
				continue;
			}

			var room = Instantiate(roomTemplate, roomList);
			room.text = Locale.GetString(roomStringId, "number", info.Get("NB", 0).ToString(),
				"players", info.PlayerCount.ToString(), "max", info.MaxPlayers.ToString());
			room.gameObject.SetActive(true);
			rooms.Add(room);
		}
	}
}
