// Stand-in for the platform achievement service (Steam, PSN, Xbox): records what is reported and holds the unlocked achievements.
using System.Collections.Generic;

public static class AchievementService
{
    // The achievements the platform holds as unlocked, in the order they were first unlocked.
    public static readonly List<string> Unlocked = new List<string>();

    // The last progress value reported for each achievement.
    public static readonly Dictionary<string, float> Progress = new Dictionary<string, float>();

    public static void Report(string id)
    {
        if (!Unlocked.Contains(id))
        {
            Unlocked.Add(id);
            UnityEngine.Debug.Log("Achievement unlocked: " + id);
        }
    }

    public static void ReportProgress(string id, float progress)
    {
        Progress[id] = progress;
    }
}
