/*
 * Mirrors every Unity log message into a Text field, one line each, survives scene loads, and
 * clears the text whenever enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugLogger : MonoBehaviour
{
    public Text logText;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        logText.text = string.Empty;
        Application.logMessageReceived += Application_logMessageReceived;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= Application_logMessageReceived;
    }

    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        // Only the message is appended; stack trace and log type are dropped.
        logText.text += condition + "\n";
    }
}
