// Stand-in for UnityEngine.SocialPlatforms (engine stand-in): the social platform interface the Google Play stand-in implements.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
    }
}
