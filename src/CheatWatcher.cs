/*
 * Persists across scene loads and turns each cheat-detection callback into a warning log plus one
 * cheating report to the scene's GameWatcher.
 */
using UnityEngine;

public class CheatWatcher : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }



    public void OnObscuredDetected() { OnCheatDetected("obscured"); }

    public void OnSpeedHackDetected() { OnCheatDetected("speed_hack"); }

    public void OnWallHackDetected() { OnCheatDetected("wall_hack"); }



    /// <summary>
    /// The cheat code appears only in the log; the report to GameWatcher carries no type.
    /// </summary>
    private void OnCheatDetected(string cheatCode)
    {
        if (Log.level >= Debug.Level.Info) { Debug.LogWarning("Detect cheat: " + cheatCode); }
        SceneSingleton<GameWatcher>.Instance.ReportCheating();
    }
}
