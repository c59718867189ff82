// Stand-in for UnityEngine.Social (engine stand-in): forwards to the active social platform, the Google Play stand-in in this build.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform active;

        public static ISocialPlatform Active
        {
            get { return active ?? GooglePlayGames.PlayGamesPlatform.Instance; }
            set { active = value; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
    }
}
