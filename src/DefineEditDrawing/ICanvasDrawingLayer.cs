using System.Windows.Input;

namespace ZalnoVex.AnalysisApplication.DefineEditDrawing
{
    /// <summary>
    /// A drawing layer that also takes the canvas's key presses and can refuse the mouse.
    /// </summary>
    public interface ICanvasDrawingLayer : ICanvasDrawingLayerBase
    {
        /// <summary>
        /// A key pressed on the canvas.
        /// </summary>
        void HandleKeyDown(KeyEventArgs keyEventArgs);

        /// <summary>
        /// A key released on the canvas.
        /// </summary>
        void HandleKeyUp(KeyEventArgs keyEventArgs);

        /// <summary>
        /// True stops the layer taking mouse input, so that no drawing can start; false gives it
        /// back.
        /// </summary>
        void LockCursor(bool lockCursor);
    }
}
