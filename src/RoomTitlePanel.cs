/*
 * Fills the title with a localized string whose number placeholder gets the room number.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomTitlePanel : MonoBehaviour
{
	[SerializeField] private Text title;
	[SerializeField] private string stringId;

	public void DisplayRoomTitle(int number)
	{
		title.text = Locale.GetString(stringId, "number", number.ToString());
	}
}
