using System;
using System.Windows.Controls;

namespace ZalnoVex.AnalysisApplication.DefineEditDrawing
{
    /// <summary>
    /// The canvas over a viewport's image on which drawings are made. Drawings register on
    /// <see cref="ResizeRequested"/> to follow zoom, pan and resize.
    /// </summary>
    public class CanvasDrawingLayerBase : Canvas, ICanvasDrawingLayerBase
    {
        #region Constructors
        /// <param name="viewportCanvas">The canvas that shows the image.</param>
        public CanvasDrawingLayerBase(IViewportCanvasBase viewportCanvas)
        {
            this.ViewportCanvas = viewportCanvas;
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Raised when the image moved or changed size.
        /// </summary>
        public event EventHandler ResizeRequested;
        #endregion Events

        #region Properties
        /// <summary>
        /// The canvas that shows the image.
        /// </summary>
        public IViewportCanvasBase ViewportCanvas { get; private set; }
        #endregion Properties

        #region Methods
        public void CallResizeHandlers()
        {
            this.ResizeRequested?.Invoke(this, EventArgs.Empty);
        }
        #endregion Methods
    }
}
