/*
 * Gun feedback for the view: muzzle particles are created once under the muzzle, and fire and
 * reload sounds play at a slightly random pitch.
 */
using UnityEngine;

public class WeaponView : MonoBehaviour {
  private const float PitchRandomRange = 0.3f;
  private enum WeaponClip {
    Fire, Reload
  }

  public Transform muzzle;
  public GameObject gunEffect;
  public AudioClip fireSound;
  public AudioClip reloadSound;

  private AudioSource audioSource;
  private ParticleSystem gunEffectParticles;
  private WeaponClip currentClip;
  public float firePitch = 1;
  public float reloadPitch = 1;

  private void Awake() {
    audioSource = GetComponent<AudioSource>();
    var obj = Instantiate(gunEffect);
    obj.transform.SetParent(muzzle, false);
    gunEffectParticles = obj.GetComponent<ParticleSystem>();
  }

  public void PlayFire() {
    gunEffectParticles.Play();
    // Firing cuts off a reload sound that is still playing.
    if (currentClip == WeaponClip.Reload) {
      audioSource.Stop();
    }
    currentClip = WeaponClip.Fire;
    SetPitch(firePitch);
    audioSource.PlayOneShot(fireSound);
  }

  public void PlayReload() {
    currentClip = WeaponClip.Reload;
    SetPitch(reloadPitch);
    audioSource.PlayOneShot(reloadSound);
  }

  private void SetPitch(float value) {
    // Pitch is drawn from value to value + 0.3, e.g. a pitch of 1 gives 1.0 to 1.3.
    audioSource.pitch = Random.Range(value, value + PitchRandomRange);
  }
}
