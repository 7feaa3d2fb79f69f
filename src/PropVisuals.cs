/*
 * Drives a prop player's disguise visuals: the shown mesh, the character controller's size,
 * network-synced camera angles and one-shot effects. ChangePropTo reads a source PropItem's mesh
 * bounds into a DisguiseData, then applies it to the container, the mesh and the controller. It
 * then places the camera pivot and the speed-boost effect from the result. The owner writes camera
 * tilt, camera rotation and container yaw in that order, and the reader takes them back in the
 * same order. On remote copies each packet records start and target angles, and LateUpdate blends
 * the camera toward the targets.
 */
using UnityEngine;

public class PropVisuals : MonoBehaviour {
	[SerializeField]
	private GameCamera propCamera;
	[SerializeField]
	private Transform cameraPivot;
	[Space]
	[SerializeField]
	private Transform propContainer;
	[SerializeField]
	private GameObject propMesh;
	[Space]
	[SerializeField]
	private GameObject deadEffect;
	[SerializeField]
	private GameObject polymorphEffect;
	[SerializeField]
	private ParticleSystem speedBoostEffect;

	private CharacterController controller;

	private bool isMine;
	private float networkFraction;

	private float clientTilt;
	private float networkTilt;

	private float clientRotation;
	private float networkRotation;

	void Awake() {
		controller = GetComponent<CharacterController>();
	}

	void LateUpdate() {
		UpdatePropView();
	}

	public void OnInstantiate(PhotonView photonView, PropData data) {
		isMine = photonView.isMine;
	}

	public void SerializeState(PhotonStream stream) {
		if (stream.isWriting) {
			stream.SendNext(propCamera.Tilt);
			stream.SendNext(propCamera.Rotation);
			stream.SendNext(propContainer.eulerAngles.y);
		} else {
			// Resetting to zero restarts the blend from the angles captured just below, so each
			// packet begins a fresh interpolation.
			networkFraction = 0f;

			clientTilt = propCamera.Tilt;
			networkTilt = (float) stream.ReceiveNext();

			clientRotation = propCamera.Rotation;
			networkRotation = (float) stream.ReceiveNext();

			float yaw = (float) stream.ReceiveNext();
			Vector3 propEulerAngles = propContainer.eulerAngles;
			propEulerAngles.y = yaw;
			propContainer.eulerAngles = propEulerAngles;
		}
	}

	public void OnDied() {
		ObjectPool.Get(deadEffect, transform.position, Quaternion.identity);
	}

	public void OnPolymorphHunters() {
		ObjectPool.Get(polymorphEffect, transform.position + controller.center, Quaternion.identity);
	}

	public void OnSpeedBoost(float duration) {
		var main = speedBoostEffect.main;
		main.duration = duration;
		speedBoostEffect.Play();
	}

	public void Rotate(float value) {
		propContainer.rotation = Quaternion.Euler(propContainer.rotation.eulerAngles.x, propContainer.rotation.eulerAngles.y + value, propContainer.rotation.eulerAngles.z);
	}

	private void UpdatePropView() {
		if (!isMine) {
			// At 9 per second the blend reaches the received angles after about 0.11 s, and
			// LerpAngle clamps the fraction at 1 until the next packet.
			networkFraction += Time.deltaTime * 9f;
			propCamera.Tilt = Mathf.LerpAngle(clientTilt, networkTilt, networkFraction);
			propCamera.Rotation = Mathf.LerpAngle(clientRotation, networkRotation, networkFraction);
		}
	}

	public void ChangePropTo(PropItem propItem) {
		DisguiseData data = GetDisguiseData(propItem);
		UpdateContainer(data);
		UpdateMesh(data);
		UpdateController(data);

		cameraPivot.position = transform.position + new Vector3(0, data.height - 0.05f, 0);
		// Must run after UpdateController, because controller.center.y has just been set to half
		// the new height.
		speedBoostEffect.transform.localPosition = new Vector3(0, controller.center.y, 0);
	}

	private DisguiseData GetDisguiseData(PropItem propItem) {
		DisguiseData data = new DisguiseData();

		data.meshFilter = propItem.GetComponent<MeshFilter>();
		data.meshRenderer = propItem.GetComponent<MeshRenderer>();

		data.forward = -propItem.transform.up;

		// Bounds y and z are swapped, so the mesh's local Z extent is treated as vertical height.
		Bounds bounds = data.meshFilter.sharedMesh.bounds;
		data.center.x = bounds.center.x;
		data.center.y = bounds.center.z;
		data.center.z = bounds.center.y;

		data.rotation = propItem.transform.eulerAngles;
		data.rotation.y = 0;

		Vector3 size = bounds.size;
		data.height = size.z;
		// Radius is half the smaller horizontal extent, so a size of (2, 1, 3) gives radius 0.5
		// and height 3.
		data.radius = size.x < size.y ? size.x : size.y;
		data.radius *= 0.5f;

		// Very flat meshes get a minimum height of 0.05 and a radius of 0.025.
		if (data.height < 0.05f) {
			data.height = 0.05f;
			data.radius = data.height * 0.5f;
		}

		// Keeps height at least twice the radius, so a size of (4, 4, 1) gives radius 2 clamped to
		// 0.5.
		if (data.height < data.radius * 2f) {
			data.radius = data.height * 0.5f;
		}

		return data;
	}

	private struct DisguiseData {
		public float radius;
		public float height;
		public Vector3 center;
		public Vector3 rotation;
		public Vector3 forward;
		public MeshFilter meshFilter;
		public MeshRenderer meshRenderer;
	}

	private void UpdateContainer(DisguiseData data) {
		// Only the horizontal centre offset is applied, and vertical stays at zero.
		propMesh.transform.localPosition = new Vector3(data.center.x, 0, data.center.z);
		propMesh.transform.localEulerAngles = data.rotation;

		Quaternion rotation = Quaternion.LookRotation(data.forward, Vector3.up);
		Vector3 localEulerAngles = rotation.eulerAngles;
		// Keeps only the yaw of the source's facing so the container stays upright.
		localEulerAngles.x = localEulerAngles.z = 0;
		propContainer.localEulerAngles = localEulerAngles;
	}

	private void UpdateMesh(DisguiseData data) {
		propMesh.GetComponent<MeshFilter>().sharedMesh = data.meshFilter.sharedMesh;
		propMesh.GetComponent<MeshRenderer>().sharedMaterials = data.meshRenderer.sharedMaterials;
		propMesh.GetComponent<MeshCollider>().sharedMesh = data.meshFilter.sharedMesh;
	}

	private void UpdateController(DisguiseData data) {
		controller.radius = data.radius;
		controller.height = data.height;

		Vector3 center = controller.center;
		// Half the height as centre puts the capsule's bottom at the transform origin.
		center.y = data.height * 0.5f;
		controller.center = center;
	}
}
