/*
 * Holds a horizontal and a vertical offset as two doubles and has no behaviour.
 */
using System.Windows;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    public class FrameOffsetInfo
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }
}
