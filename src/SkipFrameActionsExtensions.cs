/*
 * Groups SkipFrameActions values by axis: IsTime is true only for next or previous frame in time,
 * IsSpace only for next or previous frame in space, and any other value gives false for both.
 */
using System;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    public static class SkipFrameActionsExtensions
    {
        public static Boolean IsTime(this SkipFrameActions action)
        {
            return action == SkipFrameActions.NextFrameInTime || action == SkipFrameActions.PreviousFrameInTime;
        }

        public static Boolean IsSpace(this SkipFrameActions action)
        {
            return action == SkipFrameActions.NextFrameInSpace || action == SkipFrameActions.PreviousFrameInSpace;
        }
    }
}
