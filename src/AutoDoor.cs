/*
 * Drives the door's "opened" animator flag from a whole-second clock, which is Photon network time
 * online and local time offline.
 */
using UnityEngine;

public class AutoDoor : MonoBehaviour {
    Animator animator;

    public int period = 2;
    private int prevTime;

    // Use this for initialization
    void Start () {
        animator = GetComponent<Animator> ();
    }

    // Update is called once per frame
    void Update () {
        int tick = PhotonNetwork.offlineMode ? (int)Time.time : (int)PhotonNetwork.time;
        // Act only when the truncated second changes, not on every frame.
        if (tick != prevTime) {
            prevTime = tick;
            UpdateTick (tick);
        }
    }

    void UpdateTick (int tick) {
        // With period 2, ticks 0, 4 and 8 open the door, ticks 2 and 6 close it, and odd ticks
        // change nothing.
        if (tick % (period * 2) == 0) {
            animator.SetBool ("opened", true);
        } else if (tick % (period) == 0) {
            animator.SetBool ("opened", false);
        }
    }
}
