using UnityEngine;

public class CheatWatcher : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }



    public void OnObscuredDetected() { OnCheatDected("obscured"); }

    public void OnSpeedHackDetected() { OnCheatDected("speed_hack"); }

    public void OnWallHackDetected() { OnCheatDected("wall_hack"); }



    private void OnCheatDected(string cheatCode)
    {
        if (Log.level >= Debug.Level.Info) { Debug.LogWarning("Detect cheat: " + cheatCode); }
        SceneSingleton<GameWatcher>.Instance.ReportCheating();
    }
}
