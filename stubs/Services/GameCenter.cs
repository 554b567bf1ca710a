// Stand-ins for the sign-in and leaderboard services (Game Center / Google Play Games): sign-in is always
// refused; scores are kept locally. Only a test's own call (SignInForTest) signs the player in.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameCenter_GPGSManager
{
    public static bool UserSignedIn { get; private set; }
    /// <summary>The last sign-in attempt has finished (so another may start).</summary>
    public static bool UserSignInComplete { get; private set; } = true;
    public static event Action<bool> SignedInEvent;

    public static void SignIn()
    {
        Debug.Log("Sign-in: refused");
        UserSignInComplete = true;
        SignedInEvent?.Invoke(false);
    }

    /// <summary>For a test only: the player signs in.</summary>
    public static void SignInForTest()
    {
        UserSignedIn = true;
        SignedInEvent?.Invoke(true);
    }
}

public static class Leaderboards
{
    /// <summary>The best score reported to each board.</summary>
    public static readonly Dictionary<string, long> scores = new Dictionary<string, long>();

    public static void ReportScore(string leaderboardId, long score, bool keepBest)
    {
        Debug.Log("Leaderboard " + leaderboardId + ": score " + score);
        if (!keepBest || !scores.TryGetValue(leaderboardId, out var best) || score > best) scores[leaderboardId] = score;
    }

    public static void Show(string leaderboardId) { Debug.Log("Leaderboard " + leaderboardId + " shown"); }
}
