/*
 * Scene-wide UI sound player: Awake reads the sound set from game settings and adds its own
 * AudioSource, and every Play method fires a one-shot so sounds can overlap.
 */
using UnityEngine;

public class UIAudio : SceneSingleton<UIAudio>
{
    private UISounds uiSounds;
    private AudioSource audioSource;

    protected override void Awake()
    {
        base.Awake();
        uiSounds = Game.My.UiSettings.sounds;
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
    }

    public void PlayClick()
    {
        PlayRandom(uiSounds.click);
    }

    public void PlayCheck()
    {
        PlayRandom(uiSounds.check);
    }

    public void PlayPopup()
    {
        Play(uiSounds.popup);
    }

    public void PlayPurchase()
    {
        Play(uiSounds.purchase);
    }

    public void Play(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }

    public void PlayRandom(AudioClip[] clips)
    {
        // Integer Random.Range excludes the top, so 3 clips give index 0 to 2; the array must be
        // non-empty.
        audioSource.PlayOneShot(clips[Random.Range(0, clips.Length)]);
    }
}
