/*
 * Points the character's hands, head and weapon through Unity's Animator IK. Callers set
 * LookVector and IsHandsBusy; LateUpdate turns the weapon target toward LookVector, and
 * OnAnimatorIK pins the hands to their target transforms and aims the head and body at the same
 * point. Setting IsHandsBusy drops the hand weights to zero.
 */
using UnityEngine;

public class CharacterIK : MonoBehaviour {

	[SerializeField]
	private float leftHandWeight;
	[SerializeField]
	private float rightHandWeight;
	[SerializeField]
	private float lookWeight;
	[SerializeField]
	private float headWeight;
	[SerializeField]
	private float bodyWeight;

	[SerializeField]
	private Transform leftHandTarget;
	[SerializeField]
	private Transform rightHandTarget;
	[SerializeField]
	private Transform weaponTarget;

	/// <summary>
	/// Used as a world-space point, not a direction, by both LookAt and SetLookAtPosition.
	/// </summary>
	public Vector3 LookVector
	{
		set;
		get;
	}

	/// <summary>
	/// When true, both hands get weight 0, so the animation alone places them.
	/// </summary>
	public bool IsHandsBusy
	{
		set;
		get;
	}

	private Animator animator;

	void Awake () {
		// Needs an Animator on the same GameObject, or OnAnimatorIK fails on a null reference.
		animator = GetComponent<Animator> ();
	}

	void LateUpdate () {

		weaponTarget.LookAt (LookVector);

	}

	/// <summary>
	/// Unity calls this only for Animator layers with IK Pass enabled.
	/// </summary>
	void OnAnimatorIK () {

		// left hand
		animator.SetIKPosition (AvatarIKGoal.LeftHand, leftHandTarget.position);
		animator.SetIKPositionWeight (AvatarIKGoal.LeftHand, IsHandsBusy ? 0 : leftHandWeight);
		animator.SetIKRotation (AvatarIKGoal.LeftHand, leftHandTarget.rotation);
		animator.SetIKRotationWeight (AvatarIKGoal.LeftHand, IsHandsBusy ? 0 : leftHandWeight);

		// right hand
		animator.SetIKPosition (AvatarIKGoal.RightHand, rightHandTarget.position);
		animator.SetIKPositionWeight (AvatarIKGoal.RightHand, IsHandsBusy ? 0 : rightHandWeight);
		animator.SetIKRotation (AvatarIKGoal.RightHand, rightHandTarget.rotation);
		animator.SetIKRotationWeight (AvatarIKGoal.RightHand, IsHandsBusy ? 0 : rightHandWeight);

		// look
		animator.SetLookAtWeight (lookWeight, bodyWeight, headWeight);
		animator.SetLookAtPosition (LookVector);


	}

}
