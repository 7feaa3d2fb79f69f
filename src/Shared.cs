/*
 * Static helpers that open the community page and this app's store listing, which is built from
 * Application.identifier.
 */
using UnityEngine;

public static class Shared
{
    private const string CommunityUrl = "https://example.com/community";

    public static void OpenCommunity()
    {
        Application.OpenURL(CommunityUrl);
    }

    public static void LaunchMarket()
    {
        Application.OpenURL("market://details?id=" + Application.identifier);
    }
}
