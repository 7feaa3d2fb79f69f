/*
 * Forces the ThirdPersonHUD's spectator team from the inspector, copying it every frame so edits
 * in play mode take effect.
 */
using UnityEngine;

public class DebugThirdPersonHUD : MonoBehaviour
{
    public Team spectatorTeam;

    private ThirdPersonHUD thirdPersonHud;

    private void Awake()
    {
        thirdPersonHud = GetComponent<ThirdPersonHUD>();
        thirdPersonHud.SpectatorTeam = spectatorTeam;
    }

    private void Update()
    {
        thirdPersonHud.SpectatorTeam = spectatorTeam;
    }
}
