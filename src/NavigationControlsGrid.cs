using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// Grid class with customized behavior to navigate using zoom and pan navigation controls in the Viewer
    /// </summary>
    public class NavigationControlsGrid : Grid
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NavigationControlsGrid() : base()
        {
            this.MouseEnter += this.OnMouseEnter;
        }

        /// <summary>
        /// Method raised on mouse enter to reset the cursor override.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="mouseEventArgs">Mouse Event Arguments</param>
        private void OnMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            // OverrideCursor is application-wide and takes precedence over every element's Cursor.
            // It stays the arrow after the pointer leaves this grid until other code changes or
            // clears it.
            Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}
