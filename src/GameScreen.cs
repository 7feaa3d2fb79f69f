/*
 * Shows or hides a screen via its CanvasGroup, switching visibility, input and raycast blocking
 * together.
 */
using UnityEngine;

public class GameScreen : MonoBehaviour
{
	CanvasGroup canvasGroup;

	// Use this for initialization
	void Start ()
	{
		// Show and Hide need this to have run first.
		canvasGroup = GetComponent<CanvasGroup> ();
	}

	public void Show ()
	{
		canvasGroup.alpha = 1f;
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;
	}

	public void Hide ()
	{
		canvasGroup.alpha = 0f;
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
	}
}
