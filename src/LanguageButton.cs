/*
 * Marks a language toggle with the language SettingsWindow switches to.
 */
using UnityEngine;

public class LanguageButton : MonoBehaviour {
    #region Component fields
    public SystemLanguage language;
    #endregion
}
