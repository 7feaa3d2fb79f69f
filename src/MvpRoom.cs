/*
 * Shows the MVP's avatar on a stand: it swaps the skin object and plays the chosen pose, adding a
 * weapon or extra object when the pose calls for one.
 */
using System.Linq;
using UnityEngine;

public class MvpRoom : MonoBehaviour
{
	[SerializeField] private SkinItems skinItems;
	[SerializeField] private WeaponItems weaponItems;
	[SerializeField] private PoseItem[] poses;
	[SerializeField] private Transform avatar;

	private GameObject skin;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The skin replaces the last one shown; the weapon and the pose's object go with it.
	/// </summary>
	public void DisplayMvp(MvpInfo info)
	{
		if (skin != null)
		{
			Destroy(skin);
		}

		var skinItem = Instantiate(skinItems.GetByName(info.skin), avatar);
		skin = skinItem.gameObject;

		// First throws when no pose has this name, and by then the previous skin is already
		// destroyed.
		var pose = poses.First(p => p.name == info.pose);
		skin.GetComponentInChildren<Animator>().Play(pose.clipName);

		if (pose.weaponOn)
		{
			// Both the weapon and the extra object are parented under the skin, which is why
			// destroying the skin removes them.
			Instantiate(weaponItems.GetByName(info.weapon), skinItem.weaponHolder);
		}

		if (pose.additionalObject != null)
		{
			Instantiate(pose.additionalObject, skin.transform);
		}
	}
}
