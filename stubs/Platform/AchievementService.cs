// Stand-in for the platform achievement service (Steam, PSN, Xbox): holds the achievements reported unlocked; progress reports are dropped.
using System.Collections.Generic;

public static class AchievementService
{
    // The achievements the platform holds as unlocked, in the order they were first unlocked.
    public static readonly List<string> Unlocked = new List<string>();

    public static void Report(string id)
    {
        if (!Unlocked.Contains(id))
        {
            Unlocked.Add(id);
            UnityEngine.Debug.Log("Achievement unlocked: " + id);
        }
    }

    // The platform holds the thresholds; the stand-in keeps no progress.
    public static void ReportProgress(string id, float progress)
    {
    }
}
