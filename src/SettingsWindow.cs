/*
 * Mirrors the stored preferences into the settings controls while the window is open: OnEnable
 * loads them from LocalPrefs.Default, OnDisable writes them back and saves. Volume is also written
 * as the slider moves, and picking a new language toggle switches Locale, records the choice and
 * raises onLanguageSwitched.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SettingsWindow : MonoBehaviour {
    [Header("General")]
    [SerializeField]
    Slider volumeSlider;
    [SerializeField]
    ToggleGroup languageGroup;
    [SerializeField]
    Toggle[] languages;
    [Header("Control")]
    [SerializeField]
    Slider sensitivitySlider;
    [SerializeField]
    Toggle verticalInversionToggle;
    [SerializeField]
    Toggle floatingJoystickToggle;
    [SerializeField]
    Toggle autoAimToggle;
    [SerializeField]
    Toggle autoShootToggle;
    [SerializeField, Space]
    UnityEvent onLanguageSwitched;

    #region Mono MonoBehaviour life circle
    /// <summary>
    /// Listeners are added once in Awake rather than on each enable, so reopening the window does
    /// not register duplicates.
    /// </summary>
    void Awake() {
        volumeSlider.onValueChanged.AddListener(OnVolumeChanged);

        foreach (var language in languages) {
            language.onValueChanged.AddListener(OnLanguageChanged);
        }
    }
    void OnEnable() {
        volumeSlider.value = LocalPrefs.Default.Volume;
        sensitivitySlider.value = LocalPrefs.Default.TouchSensitivity;
        verticalInversionToggle.isOn = LocalPrefs.Default.VerticalInversion;
        floatingJoystickToggle.isOn = LocalPrefs.Default.FloatingJoystick;
        autoAimToggle.isOn = LocalPrefs.Default.AutoAim;
        autoShootToggle.isOn = LocalPrefs.Default.AutoShoot;

        foreach (var language in languages) {
            // Language can only be changed in the lobby; elsewhere the toggles show the current
            // choice but stay locked.
            language.interactable = Game.My.Stage == GameStage.Lobby;
            language.SetValue(language.GetComponent<LanguageButton>().language == Locale.Language);
        }
    }
    void OnDisable() {
        LocalPrefs.Default.Volume = volumeSlider.value;
        LocalPrefs.Default.TouchSensitivity = sensitivitySlider.value;
        LocalPrefs.Default.VerticalInversion = verticalInversionToggle.isOn;
        LocalPrefs.Default.FloatingJoystick = floatingJoystickToggle.isOn;
        LocalPrefs.Default.AutoAim = autoAimToggle.isOn;
        LocalPrefs.Default.AutoShoot = autoShootToggle.isOn;
        LocalPrefs.Default.Save();
    }
    #endregion

    #region MonoBehaviour SettingsWindow
    public void OnOpenCommunity() {
        Shared.OpenCommunity();
    }
    #endregion
    #region Event handling
    void OnVolumeChanged(float value) {
        LocalPrefs.Default.Volume = value;
    }
    void OnLanguageChanged(bool on) {
        // A group switch fires off for the old toggle and on for the new, so only the on event is
        // handled.
        if (!on) {
            return;
        }

        // The handler does not know which toggle fired, so it reads the group's active toggle;
        // choosing the language already in use changes nothing.
        var newLanguage = languageGroup.GetActiveToggle().GetComponent<LanguageButton>().language;
        var changed = (newLanguage != Locale.Language);

        if (changed) {
            Locale.SwitchLanguage(newLanguage);
            LocalPrefs.Default.SelectedLanguage = newLanguage;
            onLanguageSwitched.Invoke();
        }
    }
    #endregion
}
