/*
 * Counts down a thrown grenade on the owning client and explodes it on timeout or on touching a
 * detonate-layer object. It damages nearby prop players through Damager, which must be set before
 * detonation, plays the effect on all clients and destroys the networked object. Only the owner's
 * copy is moved by physics.
 */
#region

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

public class Grenade : MonoBehaviour {
    [Space]
    [SerializeField]
    private LayerMask obstacleLayer;

    [SerializeField]
    private LayerMask detonateLayer;

    [SerializeField]
    private LayerMask hitLayer;

    [SerializeField]
    private GameObject explosionEffect;

    private PhotonView photonView;
    private bool needExplode;
    /// <summary>
    /// Starts at detonateTime and drops by unscaled time, so changing Time.timeScale does not
    /// change the fuse.
    /// </summary>
    private float detonateCountdown;

    [SerializeField]
    private float detonateTime = 2f;

    [SerializeField]
    private float explosionRadius = 2.5f;

    [SerializeField]
    private int minDamage = 20;

    [SerializeField]
    private int maxDamage = 120;

    public IWeaponDamager Damager { get; set; }

    #region Lifecycle Methods

    private void Start() {
        photonView = GetComponent<PhotonView>();
        detonateCountdown = detonateTime;
        GetComponent<Rigidbody>().isKinematic = !photonView.isMine;
    }

    private void Update() {
        if (photonView.isMine) {
            detonateCountdown -= Time.unscaledDeltaTime;

            if (detonateCountdown < 0 || needExplode)
                Explode();
        }
    }

    private void OnCollisionEnter(Collision collision) {
        // Only sets a flag; the explosion happens in the owner's next Update, since only the owner
        // checks it.
        if (detonateLayer.IsInLayer(collision.gameObject))
            needExplode = true;
    }

    #endregion

    #region Logic

    private void Explode() {
        var position = transform.position;
        var hits = Physics.OverlapSphere(position, explosionRadius, hitLayer);
        var propsTransforms = new List<Transform>();

        foreach (Collider hit in hits) {
            var isPlayer = hit.tag == "Player";
            if (isPlayer) {
                propsTransforms.Add(hit.transform);
            }
        }

        foreach (Transform t in propsTransforms) {
            var ray = new Ray {
                origin = t.position,
                direction = position - t.position
            };

            // The ray stops 0.25 short of the grenade, so an obstacle inside that last stretch
            // does not shield the target.
            var distTo = (position - t.position).magnitude - 0.25f;

            bool isObstacle = Physics.Raycast(ray, distTo, obstacleLayer);
            if (isObstacle)
                continue;


            Prop prop = t.GetComponentInParent<Prop>();

            var distance = Vector3.Distance(position, t.position);

            if (distance > explosionRadius)
                distance = explosionRadius;

            // Linear falloff: with the defaults (radius 2.5, damage 120 down to 20), a target 1.25
            // away gets relation 0.5 and 120 + 0.5 * (20 - 120) = 70; at or beyond the radius it
            // gets 20.
            var relation = distance / explosionRadius;
            var damage = maxDamage + relation * (minDamage - maxDamage);

            Damager.ExplodePropPlayer(prop, (int) damage);
        }


        // Offline the handler is called directly instead of through an RPC.
        if (PhotonNetwork.offlineMode)
            OnExplode();
        else
            photonView.RPC("OnExplode", PhotonTargets.All);


        PhotonNetwork.Destroy(gameObject);
    }

    [PunRPC]
    private void OnExplode() {
        Instantiate(explosionEffect, transform.position, Quaternion.identity);
    }

    #endregion
}
