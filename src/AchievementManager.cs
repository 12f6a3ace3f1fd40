/*
 * Passes the game's achievement variables on to the platform's achievement service. Memory.Set
 * calls CheckAchievement for every variable starting with "$ach". A "$ach_<id>" variable is an
 * achievement: true unlocks <id>, a number is its progress (the platform holds the thresholds, as
 * with $ach_tooSophisticated and $ach_sophisticatedTaste, which get the same count). Each value is
 * reported once, when it changes. "$achPersist_" variables are not achievements but trackers that
 * Memory keeps in the configuration's achPersist list; they are not reported.
 * The reportAch tag sets ForceUpdate, and the next frame reports every achievement value seen so
 * far again. RestoreAchievementValues, run when the configuration is restored
 * (Configuration.UpdateManagers), sets the achievements the platform already holds as unlocked
 * back to true in Memory, so content gated on them (the EX button on $ach_leadOn) opens again.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager : Manager
{
    private const string ACHIEVEMENT_VARIABLE_PREFIX = "$ach_";

    static AchievementManager _instance;

    public static AchievementManager Instance
    {
        get { return GetInstance(ref _instance); }
        private set { }
    }

    /// <summary>
    /// Set by the reportAch tag: the next Update reports every known achievement value again.
    /// </summary>
    public bool ForceUpdate;

    /// <summary>
    /// The last value reported for each achievement variable.
    /// </summary>
    private Dictionary<string, string> _reported;

    protected override void Init()
    {
        _reported = new Dictionary<string, string>();
    }

    public void CheckAchievement(string key)
    {
        if (!key.StartsWith(ACHIEVEMENT_VARIABLE_PREFIX))
        {
            return;
        }

        ScriptValue value = Memory.Get(key);
        string last;
        if (_reported.TryGetValue(key, out last) && last == value.ToString())
        {
            return;
        }
        Report(key, value);
    }

    public void RestoreAchievementValues()
    {
        foreach (string id in new List<string>(AchievementService.Unlocked))
        {
            string key = ACHIEVEMENT_VARIABLE_PREFIX + id;
            _reported[key] = Memory.BOOLEAN_TRUE;
            Memory.Set(key, true);
        }
    }

    private void Update()
    {
        if (ForceUpdate)
        {
            ForceUpdate = false;
            foreach (string key in new List<string>(_reported.Keys))
            {
                Report(key, Memory.Get(key));
            }
        }
    }

    private void Report(string key, ScriptValue value)
    {
        _reported[key] = value.ToString();
        string id = key.Substring(ACHIEVEMENT_VARIABLE_PREFIX.Length);

        if (Memory.IsNumeric(value))
        {
            AchievementService.ReportProgress(id, (float)value);
        }
        else if ((bool)value)
        {
            AchievementService.Report(id);
        }
    }
}
