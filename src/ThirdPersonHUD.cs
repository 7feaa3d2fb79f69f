/*
 * Keeps one pooled Player3rdBar per player in PlayersInGame and, each LateUpdate, places each
 * visible bar above its player's head in screen space. OnEnable loads the current players, then
 * follows the PlayerAdded and PlayerRemoved events; OnDisable returns every bar to ObjectPool and
 * unsubscribes. Bar colors depend on the player's kind and on SpectatorTeam.
 */
#region Using Statements
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
#endregion
public class ThirdPersonHUD : MonoBehaviour
{
	#region Inspector variables

	[SerializeField] private GameObject playerBarPrefab;
	[SerializeField] private LayerMask obstacleLayer;
	[SerializeField] private float offsetYPosition = 10f;
	[Space]
	[SerializeField] private float minScale = 0.4f;
	[SerializeField] private float maxScale = 1.4f;
	[SerializeField] private float minDistance = 1.5f;
	[SerializeField] private float maxDistance = 10.0f;
	#endregion

	#region Private variables

	private Team spectatorTeam;

	/// <summary>
	/// Holds bars taken from ObjectPool; RemovePlayer and OnDisable release a bar before dropping
	/// its entry.
	/// </summary>
	private Dictionary<IPlayerInGame, Player3rdBar> playersBars = new Dictionary<IPlayerInGame, Player3rdBar>();

	/// <summary>
	/// One slot is enough, because UpdatePlayers only checks whether the ray hit anything.
	/// </summary>
	private RaycastHit[] obstacleHit = new RaycastHit[1];

	#endregion

	#region Public properties

	public Team SpectatorTeam
	{
		// Setting the team recolors every existing bar at once; bars added later get their color
		// in AddPlayer.
		set
		{
			spectatorTeam = value;

			foreach(var playerBar in playersBars)
			{
				SetPlayerBarColor(playerBar.Key, playerBar.Value);
			}
		}

		get
		{
			return spectatorTeam;
		}
	}

	#endregion

	#region MonoBehaviour

	void OnEnable()
	{
		foreach (var player in PlayersInGame.All)
		{
			AddPlayer(player);
		}

		PlayersInGame.PlayerAdded += PlayersInGame_PlayerAdded;
		PlayersInGame.PlayerRemoved += PlayersInGame_PlayerRemoved;
	}

	void OnDisable()
	{
		foreach (var playerBar in playersBars.Values)
		{
			ObjectPool.Release(playerBar.gameObject);
		}

		playersBars.Clear();

		PlayersInGame.PlayerAdded -= PlayersInGame_PlayerAdded;
		PlayersInGame.PlayerRemoved -= PlayersInGame_PlayerRemoved;
	}

	void LateUpdate()
	{
		UpdatePlayers();
	}

	#endregion

	#region Public methods

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	#endregion

	#region Event Callbacks

	private void PlayersInGame_PlayerAdded(IPlayerInGame player)
	{
		AddPlayer(player);
	}

	private void PlayersInGame_PlayerRemoved(IPlayerInGame player)
	{
		RemovePlayer(player);
	}

	#endregion

	#region private

	private void AddPlayer(IPlayerInGame player)
	{
		var go = ObjectPool.Get(playerBarPrefab);
		go.name = "Player_" + player.Nickname;
		go.transform.SetParent(transform, false);

		var playerBar = go.GetComponent<Player3rdBar>();
		// Bars start hidden; only UpdatePlayers turns one on, after it passes the visibility
		// checks.
		playerBar.gameObject.SetActive(false);

		SetPlayerBarColor(player, playerBar);

		playersBars[player] = playerBar;

		playerBar.DisplayNickname(player.Nickname);
		playerBar.NicknameActive = true;
		playerBar.EmojiActive = false;
		playerBar.HealthActive = true;
	}

	private void RemovePlayer(IPlayerInGame player)
	{
		if (playersBars.ContainsKey(player) == false)
		{
			return;
		}

		ObjectPool.Release(playersBars[player].gameObject);
		playersBars.Remove(player);
	}

	/// <summary>
	/// Spectators see role colors, and a viewer's own side shows as Teammate. Hunters see props as
	/// Enemy, props see hunters as Hunter, and any other team value leaves the previous color.
	/// </summary>
	private void SetPlayerBarColor(IPlayerInGame player, Player3rdBar bar)
	{
		if (player.Kind == PlayerKind.Hunter)
		{
			if (spectatorTeam == Team.Spectators)
			{
				bar.SetColorMode(Player3rdBar.ColorMode.Hunter);
			}
			else if (spectatorTeam == Team.Hunters)
			{
				bar.SetColorMode(Player3rdBar.ColorMode.Teammate);
			}
			else if (spectatorTeam == Team.Props)
			{
				bar.SetColorMode(Player3rdBar.ColorMode.Hunter);
			}
		}
		else if (player.Kind == PlayerKind.Prop)
		{
			if (spectatorTeam == Team.Spectators)
			{
				bar.SetColorMode(Player3rdBar.ColorMode.Prop);
			}
			else if (spectatorTeam == Team.Hunters)
			{
				bar.SetColorMode(Player3rdBar.ColorMode.Enemy);
			}
			else if (spectatorTeam == Team.Props)
			{
				bar.SetColorMode(Player3rdBar.ColorMode.Teammate);
			}
		}
	}

	private void UpdatePlayers()
	{
		if (Camera.allCamerasCount == 0)
		{
			return;
		}

		var cameraHUD = Camera.allCameras[0];
		// Farthest first, so the sibling index set at the end draws nearer bars later, on top of
		// farther ones.
		var playersBarsSorted = playersBars.OrderByDescending(player => Vector3.Distance(player.Key.Center, cameraHUD.transform.position));

		int barIndex = 0;

		foreach (var playerOrder in playersBarsSorted)
		{
			var playerInGame = playerOrder.Key;
			var playerBar = playerOrder.Value;

			if (playerInGame.Alive == false)
			{
				playerBar.gameObject.SetActive(false);
				continue;
			}

			if (playerInGame.CameraMode == PlayerCameraMode.Controlled)
			{
				playerBar.gameObject.SetActive(false);
				continue;
			}

			var barPos = cameraHUD.WorldToScreenPoint(playerInGame.HeadUp);

			// A z of zero or less means the head is behind the camera, so that case is treated as
			// off-screen.
			if (
				barPos.x <= 0 ||
				barPos.x >= Screen.width ||
				barPos.y <= 0 ||
				barPos.y >= Screen.height ||
				barPos.z <= 0
			)
			{
				playerBar.gameObject.SetActive(false);
				continue;
			}

			Vector3 direction = playerInGame.Center - cameraHUD.transform.position;
			float distance = Vector3.Distance(playerInGame.Center, cameraHUD.transform.position);
			// The ray runs from the camera toward the player's center and stops at that distance,
			// so anything on obstacleLayer in between hides the bar.
			bool obstacle = Physics.RaycastNonAlloc(cameraHUD.transform.position, direction, obstacleHit, distance, obstacleLayer) > 0;

			if (obstacle)
			{
				playerBar.gameObject.SetActive(false);
				continue;
			}

			bool isProp = playerInGame.Kind == PlayerKind.Prop;

			if (isProp)
			{
				var prop = playerInGame as Prop;

				// Hunters see a hidden prop's bar only while it taunts, and then only its emoji;
				// for other viewers a taunt just swaps the nickname for the emoji. Hunter bars
				// keep the flags set in AddPlayer.
				if (spectatorTeam == Team.Hunters && prop.Hidden)
				{
					if (prop.IsTaunting)
					{
						playerBar.NicknameActive = false;
						playerBar.EmojiActive = true;
						playerBar.HealthActive = false;
					}
					else
					{
						playerBar.gameObject.SetActive(false);
						continue;
					}
				}
				else
				{
					playerBar.NicknameActive = !prop.IsTaunting;
					playerBar.EmojiActive = prop.IsTaunting;
					playerBar.HealthActive = true;
				}
			}

			playerBar.DisplayHealth(playerInGame.Health, playerInGame.MaxHealth);

			if (distance >= maxDistance)
			{
				playerBar.SetScale(minScale);
			}
			else if (distance <= minDistance)
			{
				playerBar.SetScale(maxScale);
			}
			else
			{
				// Linear from maxScale at minDistance to minScale at maxDistance: with the
				// defaults, distance 5.75 gives 0.5 and a scale of 0.9.
				float scaleDistance = (distance - minDistance) / (maxDistance - minDistance);
				playerBar.SetScale(maxScale + scaleDistance * (minScale - maxScale));
			}

			// The offset is in screen pixels, applied after projection, so the lift does not
			// change with distance.
			barPos.y += offsetYPosition;
			playerBar.transform.position = barPos;

			playerBar.transform.SetSiblingIndex(barIndex++);
			playerBar.gameObject.SetActive(true);
		}
	}

	#endregion
}
