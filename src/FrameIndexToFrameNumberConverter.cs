using System;
using System.Globalization;
using System.Windows.Data;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// Turns a 0-based flat frame index (ViewportViewModel.FrameIndex) into the 1-based frame
    /// number that ViewportCanvas.FrameNumber takes.
    /// </summary>
    [ValueConversion(typeof(int), typeof(int))]
    public class FrameIndexToFrameNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value - 1;
        }
    }
}
