/*
 * Provides two event-reporting calls marked Conditional on UNITY_XBOXONE, so calls to them are
 * removed from callers unless that symbol is defined; both bodies are empty and do nothing even
 * then.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DataPlatform
{
    public class Events
    {
        [Conditional("UNITY_XBOXONE")]
        public static void SendAchievementUnlocked(string UserId, ref System.Guid PlayerSessionId, int AchievementID)
        {
        }

        [Conditional("UNITY_XBOXONE")]
        public static void SendRichPresenceLocation(string UserId, ref System.Guid PlayerSessionId, string PlayerLocation)
        {
        }
    }
}
