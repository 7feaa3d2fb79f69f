/*
 * Holds the player's local settings in a single instance, which reads them from PlayerPrefs when
 * first used. Setters change only memory, except Volume, which is also applied to AudioListener at
 * once. Save writes every value back and then raises OnPrefsChanged.
 */
using System;
using UnityEngine;

public class LocalPrefs
{
    public static readonly LocalPrefs Default = new LocalPrefs();

    public event Action OnPrefsChanged;

    private float volume;

    public float Volume
    {
        get { return volume; }
        set
        {
            volume = value;
            AudioListener.volume = value;
        }
    }

    public float TouchSensitivity { get; set; }
    public bool VerticalInversion { get; set; }
    public bool FloatingJoystick { get; set; }
    public bool AutoAim { get; set; }
    public bool AutoShoot { get; set; }
    public SystemLanguage SelectedLanguage { get; set; }

    private LocalPrefs()
    {
        // The backing field is set directly, so AudioListener is not touched during construction.
        volume = PlayerPrefs.GetFloat("Volume", 1f);
        TouchSensitivity = PlayerPrefs.GetFloat("TouchSensitivity", 1f);
        // Booleans are stored as 1 or 0, and any other stored integer reads as false.
        VerticalInversion = PlayerPrefs.GetInt("VerticalInversion", 0) == 1;
        FloatingJoystick = PlayerPrefs.GetInt("FloatingJoystick", 1) == 1;
        AutoAim = PlayerPrefs.GetInt("AutoAim", 1) == 1;
        AutoShoot = PlayerPrefs.GetInt("AutoShoot", 0) == 1;
        // The default is English when nothing is stored.
        SelectedLanguage = (SystemLanguage)PlayerPrefs.GetInt("SelectedLanguage", (int)SystemLanguage.English);
    }

    public void Save()
    {
        PlayerPrefs.SetFloat("Volume", Volume);
        PlayerPrefs.SetFloat("TouchSensitivity", TouchSensitivity);
        PlayerPrefs.SetInt("VerticalInversion", VerticalInversion ? 1 : 0);
        PlayerPrefs.SetInt("FloatingJoystick", FloatingJoystick ? 1 : 0);
        PlayerPrefs.SetInt("AutoAim", AutoAim ? 1 : 0);
        PlayerPrefs.SetInt("AutoShoot", AutoShoot ? 1 : 0);
        PlayerPrefs.SetInt("SelectedLanguage", (int)SelectedLanguage);
        PlayerPrefs.Save();

        // Listeners hear about changes only after they are saved, not while values are being
        // edited.
        if (OnPrefsChanged != null) { OnPrefsChanged(); }
    }
}
