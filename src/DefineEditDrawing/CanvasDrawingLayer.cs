using System.Windows.Input;

namespace ZalnoVex.AnalysisApplication.DefineEditDrawing
{
    /// <summary>
    /// The drawing layer of a viewport canvas: it passes the canvas's key presses on to the
    /// drawing tools and can refuse the mouse.
    /// </summary>
    public class CanvasDrawingLayer : CanvasDrawingLayerBase, ICanvasDrawingLayer
    {
        #region Constructors
        /// <param name="viewportCanvas">The canvas that shows the image.</param>
        public CanvasDrawingLayer(IViewportCanvas viewportCanvas) : base(viewportCanvas)
        {
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Raised for a key pressed on the canvas.
        /// </summary>
        public event KeyEventHandler CanvasKeyDown;

        /// <summary>
        /// Raised for a key released on the canvas.
        /// </summary>
        public event KeyEventHandler CanvasKeyUp;
        #endregion Events

        #region Methods
        public void HandleKeyDown(KeyEventArgs keyEventArgs)
        {
            this.CanvasKeyDown?.Invoke(this, keyEventArgs);
        }

        public void HandleKeyUp(KeyEventArgs keyEventArgs)
        {
            this.CanvasKeyUp?.Invoke(this, keyEventArgs);
        }

        public void LockCursor(bool lockCursor)
        {
            this.IsHitTestVisible = !lockCursor;
        }
        #endregion Methods
    }
}
