/*
 * Maps each viewport cursor kind to a stock WPF cursor and sets it as the application-wide
 * override, which holds over every element until it is reset.
 */
using System.Windows.Input;

namespace ZalnoVex.AnalysisApplication.Helpers
{
    /// <summary>
    /// Sets the application-wide cursor.
    /// </summary>
    public static class CursorsManager
    {
        #region Methods
        /// <summary>
        /// Sets <see cref="Mouse.OverrideCursor"/>; <see cref="CursorTypes.SystemArrow"/> clears it.
        /// </summary>
        public static void SetCursor(CursorTypes cursorType)
        {
            switch (cursorType)
            {
                case CursorTypes.Pan:
                    Mouse.OverrideCursor = Cursors.SizeAll;
                    break;
                case CursorTypes.Grab:
                    Mouse.OverrideCursor = Cursors.Hand;
                    break;
                case CursorTypes.Adjust:
                    Mouse.OverrideCursor = Cursors.Cross;
                    break;
                // SystemArrow, and any value outside the enum, lands here; null removes the
                // override, so each element shows its own cursor again.
                default:
                    Mouse.OverrideCursor = null;
                    break;
            }
        }
        #endregion Methods
    }
}
