/*
 * The spectator overlay after a death. Show opens it with both panels hidden, DisplayControls or
 * DisplayPropCaught then picks one of the two panels, and LockRespawn switches the respawn
 * button's interactivity.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpectatorHUD : MonoBehaviour
{
	[SerializeField] private GameObject controls;
	[SerializeField] private Button respawnButton;
	[SerializeField] private GameObject propCaught;

	public void Show()
	{
		// Nothing shows until DisplayControls or DisplayPropCaught, so the pause after a death is empty.
		controls.SetActive(false);
		propCaught.SetActive(false);
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void LockRespawn(bool locked)
	{
		// Turning off interactable leaves the button visible but unclickable.
		respawnButton.interactable = !locked;
	}

	public void DisplayControls()
	{
		propCaught.SetActive(false);
		controls.SetActive(true);
	}

	public void DisplayPropCaught()
	{
		controls.SetActive(false);
		propCaught.SetActive(true);
	}
}
